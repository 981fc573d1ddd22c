using System.Collections.Generic;
using Model;
using Model.Data;
using Domino = Model.Data;
using Main = ExportLibrary;

namespace ExportLibrary
{
	/// <summary>
	/// List of operation results
	/// </summary>
	public enum ExportResultStatus
	{
		/// <summary>
		/// NoMoreItems ends the sequence for the repeated getters such as GetProperty and
		/// GetFeature.
		/// </summary>
		OK,			/// successful operation
		Abort,		/// user aborted operation
		Fail,		/// operation failed
		NoMoreItems,/// no more node in the sequence
	}


    /// <summary>
    /// interface for exporter callbacks.
    /// </summary>
    public interface IExportCallback
    {
        /// <summary>
        /// caller can get case information from database using this function
        /// </summary>
        ExportResultStatus GetCaseInfo(out Domino::CaseInfo node);

        /// <summary>
        /// caller can get product information from database using this function
        /// </summary>
        ExportResultStatus GetProductInfo(out Domino::ProductInfo node);

        /// <summary>
        /// caller can request each device property by one
        /// </summary>
        ExportResultStatus GetProperty(out ReportProperties property);

        /// <summary>
        /// caller can get device title
        /// </summary>
        ExportResultStatus GetDeviceTitle(out string deviceTitle);

        /// <summary>
        /// called when the necessity to load next part of features has occurred.
        /// The caller should load new part of files/directories/contacts/BCs etc.
        /// during this method.
        /// </summary>
        ExportResultStatus GetFeature(out ReportTreeNode node);

        /// <summary>
        /// called when the necessity to load next part of files/directories has occurred.
        /// The caller should load new part of files/directories during this method.
        /// </summary>
        ExportResultStatus GetStorageCatalog(out ReportTreeNode node);

        /// <summary>
        /// called when the necessity to load next part of BCs has occurred.
        /// The caller should load new part of Bookmarks during this method.
        /// </summary>
        ExportResultStatus GetBookmarks(out Main::ReportTreeNode node);
    }
}
