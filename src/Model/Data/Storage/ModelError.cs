namespace Model.Data.Storage
{
    /// <summary>
    /// Error of the storage, carried as ModelException.Param and by IStorageModel.Error.
    /// </summary>
    public class ModelError
    {
        public enum ClassError
        {
            CANNOT_LOAD_LIB,
            SQL_ERROR
        }

        private int errorCode_;
        private ClassError classError_;
        private string messageKey_;

        /// <param name="messageKey">Resource key of the message shown to the user</param>
        public ModelError(int errorCode, ClassError classError, string messageKey)
        {
            errorCode_ = errorCode;
            classError_ = classError;
            messageKey_ = messageKey;
        }

        public int ErrorCode
        {
            get { return errorCode_; }
        }

        public ClassError Class
        {
            get { return classError_; }
        }

        public string MessageKey
        {
            get { return messageKey_; }
        }
    }
}
