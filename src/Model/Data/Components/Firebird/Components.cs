using Model.Data.Storage.Firebird;

namespace Model.Data.Components.Firebird
{
    /// <summary>
    /// 
    /// </summary>
    public class Components : Data.Components.Components
    {
        /// <summary>
        /// 
        /// </summary>
        private Model.Data.Storage.Firebird.StorageModel model_;
        /// <summary>
        /// Ленивая инициализация составного элемента дерева "Вложения" 
        /// реализующего конкретный набор функциональности из класса AttachmentsComponent
        /// </summary>
        public override Data.Components.AttachmentsComponent Attachments
        {
            get
            {
                // Created with whatever model is current; after the database is cleared the field
                // is reset and a new component is built on the next access.
                if (attachments_ == null)
                {
                    attachments_ = new AttachmentsComponent(model_);
                }
                return attachments_;
            }
        }
        /// <summary>
        /// Ленивая инициализация составного элемента дерева "Закладки" 
        /// реализующего конкретный набор функциональности из класса BookmarksComponent
        /// </summary>
        public override Data.Components.BookmarksComponent Bookmarks
        {
            get
            {
                if (bookmarks_ == null)
                {
                    bookmarks_ = new BookmarksComponent(model_);
                }
                return bookmarks_;
            }
        }
        /// <summary>
        /// Ленивая инициализация составного элемента дерева "Информация о документе" 
        /// реализующего конкретный набор функциональности из класса CaseInfoComponent
        /// </summary>
        public override Data.Components.CaseInfoComponent CaseInfo
        {
            get
            {
                if (caseInfo_ == null)
                {
                    caseInfo_ = new CaseInfoComponent(model_);
                }
                return caseInfo_;
            }
        }
        /// <summary>
        /// Ленивая инициализация составного элемента дерева "Классификатор" 
        /// реализующего конкретный набор функциональности из класса SorterComponent
        /// </summary>
        public override Data.Components.SorterComponent Sorter
        {
            get
            {
                if (sorter_ == null)
                {
                    sorter_ = new SorterComponent(model_);
                }
                return sorter_;
            }
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="model"></param>
        public void SetModel(Model.Data.Storage.Firebird.StorageModel model)
        {
            // Handlers are attached only when the model changes, so calling SetModel again with
            // the same model does not subscribe twice.
            if (model_ != model)
            {
                // The previous model's handlers are detached, so an old model no longer resets
                // these components.
                if (model_ != null)
                {
                    model_.DatabaseCleared -= new Storage.IStorageModel.DatabaseCleareEventHandler(Model_DatabaseCleared);
                    model_.DatabaseOpened -= new Storage.IStorageModel.DatabaseOpenEventHandler(Model_DatabaseOpened);
                }
                model_ = model;
                model_.DatabaseCleared += new Storage.IStorageModel.DatabaseCleareEventHandler(Model_DatabaseCleared);
                model_.DatabaseOpened += new Storage.IStorageModel.DatabaseOpenEventHandler(Model_DatabaseOpened);
                (Attachments as AttachmentsComponent).SetModel(model);
                (Bookmarks as BookmarksComponent).SetModel(model);
                (CaseInfo as CaseInfoComponent).SetModel(model);
                (Sorter as SorterComponent).SetModel(model);
            }
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="filename"></param>
        void Model_DatabaseOpened(string filename)
    {
        }
        /// <summary>
        /// 
        /// </summary>
        void Model_DatabaseCleared()
        {
            // Dropping the components makes the getters rebuild them, so no data from the cleared
            // database stays cached.
            bookmarks_ = null;
            attachments_ = null;
            caseInfo_ = null;
            sorter_ = null;
        }
        /// <summary>
        /// 
        /// </summary>
        public void Commit()
        {
            ((IComponent)Attachments).Commit();
            ((IComponent)Bookmarks).Commit();
            ((IComponent)CaseInfo).Commit();
            ((IComponent)Sorter).Commit();
        }
    }
}
