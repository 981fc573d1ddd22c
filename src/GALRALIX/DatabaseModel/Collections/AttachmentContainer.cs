/*
 * Holds a list of Attachment objects as a data entity, so that XML serialization writes them as a
 * flat run of Attachment elements with no wrapper element.
 */
using System.Collections.Generic;
using GALRALIX.DatabaseModel.Database;
using System.Xml.Serialization;

namespace GALRALIX.DatabaseModel.Collections
{
    public class AttachmentContainer : DataEntity
    {
        #region Ctor
        public AttachmentContainer()
        {
            attachments = new List<Attachment>();
        }

        /// <summary>
        /// Keeps the caller's list itself rather than a copy, so later changes to that list show
        /// here.
        /// </summary>
        public AttachmentContainer(List<Attachment> attachments)
        {
            this.attachments = attachments;
        }
        #endregion

        private List<Attachment> attachments;

        [XmlElement("Attachment", typeof(Attachment))]
        public List<Attachment> Attachments
        {
            get { return attachments; }
            set { attachments = value; }
        }
    }
}
