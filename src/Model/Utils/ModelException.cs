/*
 * Exceptions for the model layer. ModelException keeps a copy of the message, an optional
 * parameter and a Status, while CaseCorruptedException keeps only a copy of the message.
 * FormattedMessage starts as the constructor's message and can be replaced later without changing
 * Message.
 */
using System;

namespace Model.Utils
{
	/// <summary>
	///  Exception used to report error during execution. 
	/// </summary>
	public class ModelException : Exception
	{
		#region Constructors
		public ModelException()
		{
		}

		public ModelException(string message)
			:base(message)
		{
			formattedMessage_ = message;
		}

		public ModelException(string message, object param)
			: base(message)
		{
			formattedMessage_ = message;
			param_ = param;
		}

		public ModelException(string message, object param, Exception innerException)
			: base(message, innerException)
		{
			formattedMessage_ = message;
			param_ = param;
		}

		/// <summary>
		/// Sets only the Status, so Message stays the default and FormattedMessage stays null.
		/// </summary>
		public ModelException(Status status)
		{
			status_ = status;
		}
		#endregion Constructors

		#region Properties
		public string FormattedMessage
		{
			get { return formattedMessage_; }
			set { formattedMessage_ = value; }
		}

		/// <summary>
		/// True only when a non-null parameter was passed to a constructor; passing null counts as
		/// unparametrized.
		/// </summary>
		public bool IsParametrized
		{
			get
			{
				if (param_ != null)
					return (true);

				return(false);
			}
		}

		public object Param
		{
			get { return param_; }
		}
		#endregion

		#region Fields
		private string formattedMessage_ = null;

		private object param_ = null;

		/// <summary>
		/// Left as the default Status, with Type Failed and null strings, unless the Status
		/// constructor is used.
		/// </summary>
		protected Status status_;

		public Status Status
		{
			get { return status_; }
		}
		#endregion
	}

	public class CaseCorruptedException : Exception
	{
		#region Constructors
		public CaseCorruptedException()
		{
		}

		public CaseCorruptedException(string message)
			: base(message)
		{
			formattedMessage_ = message;
		}
		#endregion Constructors

		#region Properties
		public string FormattedMessage
		{
			get { return formattedMessage_; }
			set { formattedMessage_ = value; }
		}
		#endregion

		#region Fields
		private string formattedMessage_ = null;
		#endregion
	}
}
