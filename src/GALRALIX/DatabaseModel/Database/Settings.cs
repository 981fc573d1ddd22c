/*
 * Holds a check state, an attached Node and a list of grid column settings. Clone copies the check
 * state and deep-clones the node when there is one; the clone starts with its own empty column
 * settings list.
 */
using System;
using GALRALIX.DatabaseModel.Collections;
using System.Collections;
using System.Xml.Serialization;
using Model.Data;

namespace GALRALIX.DatabaseModel.Database
{
	public class Settings : ICloneable
	{
        #region Fields
		private CheckState checkState;

		private Node property;

        private ArrayList gridColumnsSettings_ = new ArrayList();

		#endregion Fields
		#region Methods

        public Settings() { }

        #region ManageByXML
		public CheckState CheckState
		{
            get{ return checkState; }
			set{ checkState = value; }
		}

		public Node Property
		{
			get{ return property; }
			set{ property = value;} 
		}

        /// <summary>
        /// Each list entry is written as a GridColumnSettings element directly inside the settings
        /// element.
        /// </summary>
        [XmlElement("GridColumnSettings", typeof(GridColumnSettings))]
        public ArrayList GridColumnsSettings
        {
            get { return gridColumnsSettings_; }
            set { gridColumnsSettings_ = value; }
        }
			
		protected void CopyTo(ref Settings settings)
		{
			settings.checkState = checkState;
			if( property != null)
				settings.property = (Node)property.Clone();
		}

		public object Clone()
		{
			Settings clone = new Settings();
			CopyTo(ref clone);
			return clone;
		}
		#endregion ManageByXML

		#endregion Methods
    }
}
