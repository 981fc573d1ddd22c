/*
 * Builds an Excel workbook report through COM interop. Initialize checks that Excel is present and
 * stores the output path, and Generate starts Excel, fills a new workbook and saves it to that
 * path. Proceed pulls case, product, storage, property and feature data from an IExportCallback,
 * calling GetProperty repeatedly until it stops returning OK. It then writes a case-information
 * sheet, plus one sheet per storage table and one per feature table. Every sheet name passes
 * through ValidateSheetName, whose sheetNames_ counter is shared across the whole report so that
 * repeated titles get numeric suffixes.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Diagnostics;
using Microsoft.Office.Interop.Excel;
using DS = Model.Data;


namespace ExportLibrary
{
    /// <summary>
    /// One instance keeps the output path and the sheet-name counters between calls. Initialize
    /// must run before Generate, and each Generate call starts with an empty name registry.
    /// </summary>
    public class ExcelReport
    {
        /// <summary>
        /// Passed for every optional COM argument that should take Excel's default.
        /// </summary>
        private object missing_ = Missing.Value;
        /// <summary>
        /// Source of the localized labels for the case-information rows, the bookmarks title and
        /// the fallback sheet name.
        /// </summary>
        private GALRALIX.ResourceManager resourceManager_ = GALRALIX.ResourceManager.Instance;
        /// <summary>
        /// Maps each sheet name already used in the current workbook to the number of times that
        /// name was requested. Keys are upper-cased because Excel compares sheet names without
        /// regard to case, and Generate replaces the dictionary with an empty one.
        /// </summary>
        private Dictionary<string, int> sheetNames_ = new Dictionary<string, int>();
        private List<string> modelNames_ = new List<string>();

        // Цвет желтого для заголовка нижней таблички
        private const int yellowColor_ = 0xCCFFFF;
        // Ширина не больше которой станет ячейка - 35
        private const int headerEtalonWidth_ = 35;
        // Максимальная длина имени листа
        private const int sheetNameSize_ = 28;

        /// <summary>
        /// Read by SaveAs in Generate; it stays null until Initialize runs.
        /// </summary>
        private string fileName_; // path to the report file

        /// <summary>
        /// Инициализация: проверка Excel и путь к файлу отчета
        /// </summary>
        /// <param name="fileName">Путь к файлу report</param>
        public void Initialize(string fileName)
        {
            // Excel availability and version are checked here, before Generate ever creates an
            // Application object.
            Utils.ExcelUtils.CheckIfExcelIsInstalled();
            Utils.ExcelUtils.CheckExcelVersion();
            fileName_ = fileName;
            // Appended on every call, so calling Initialize twice leaves each caption in the list
            // twice.
            modelNames_.Add("MODEL");
            modelNames_.Add("MODEL NAME");
            modelNames_.Add("DESCRIPTION");
            
        }

        /// <summary>
        /// Генерирует отчет Excel
        /// </summary>
        /// <param name="callback">ExporterCallback</param>
        public void Generate(IExportCallback callback)
        {
            // Both COM references start as null so the finally block can tell which of them were
            // created before a failure.
            Microsoft.Office.Interop.Excel.Application app = null;
            Microsoft.Office.Interop.Excel.Workbook objBook = null;
            // The caller's culture is captured before the switch below so the finally block can
            // restore it whatever happens.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // A fresh registry for each report, so suffix numbering restarts at the first use of
            // each name in every workbook.
            sheetNames_ = new Dictionary<string, int>();
            try
            {
                app = new Microsoft.Office.Interop.Excel.Application();
                // The Excel calls run in en-US; the finally puts the caller's culture back.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
                // Switches this Excel instance to R1C1 reference style before the workbook is
                // added.
                app.ReferenceStyle = Microsoft.Office.Interop.Excel.XlReferenceStyle.xlR1C1;
                // The new workbook's active sheet becomes the case-information sheet in Proceed.
                objBook = app.Workbooks.Add(missing_);

                Proceed(objBook, callback);

                // Saved only after all sheets are filled, in xlWorkbookNormal format, to the path
                // from Initialize. An exception from Proceed skips both the save and the close.
                objBook.SaveAs(fileName_, XlFileFormat.xlWorkbookNormal, missing_, missing_, false, false, Microsoft.Office.Interop.Excel.XlSaveAsAccessMode.xlNoChange, missing_, false, missing_, missing_, missing_);

                objBook.Close(missing_, missing_, missing_);
            }
            catch (Exception exc)
            {
                // writting into log file
                Trace.WriteLine("ExportGenerator ERROR.");
                Trace.WriteLine(exc.Message);
                Trace.WriteLine(exc.StackTrace);
                // Rethrown after logging, so the caller sees the original exception and its stack.
                throw;
            }
            finally
            {
                if (app != null)
                {
                    // Quit runs before the references are released, including when SaveAs or Close
                    // was never reached.
                    app.Quit();
                }

                if (objBook != null)
                {
                    // The workbook is released first, then the application, so neither COM object
                    // waits for finalization.
                    Marshal.ReleaseComObject(objBook);
                    objBook = null;
                }

                if (app != null)
                {
                    Marshal.ReleaseComObject(app);
                    app = null;
                }
                // Restored last, after Excel has been shut down and released.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        /// <summary>
        /// Заполняет рабочую книгу данными отчета
        /// </summary>
        /// <param name="objBook">рабочий листбук</param>
        /// <param name="callback"></param>
        private void Proceed(Microsoft.Office.Interop.Excel.Workbook objBook, IExportCallback callback)
        {
            DS.CaseInfo caseInfo = null;
            DS.ProductInfo productInfo = null;
            // Maps each feature tree to the text shown as the Name: header of its sheets: the
            // device title for device features, the localized bookmarks title for bookmarks. Add
            // throws on a node already present, so each feature node must be a distinct object.
            Dictionary<ReportTreeNode, string> features = new Dictionary<ReportTreeNode, string>();
            List<ReportProperties> properties = new List<ReportProperties>();
            List<ReportTreeNode> caseStorages = new List<ReportTreeNode>();

            // Получение краткой информации об устройстве
            ExportResultStatus statusCaseInfo = callback.GetCaseInfo(out caseInfo);
            // Any status other than OK stops the whole report. The exception propagates through
            // Generate, which quits Excel without saving.
            if (statusCaseInfo != ExportResultStatus.OK)
            {
                // writting into log file
                Trace.WriteLine("GetCaseInfo ERROR.");
                Trace.WriteLine(Convert.ToString(statusCaseInfo));
                String errorMsg = "GetCaseInfo ERROR. statusCaseInfo is " + Convert.ToString(statusCaseInfo) + ".";
                throw new Exception(errorMsg);
            }

            // Получение информации о продукте
            ExportResultStatus statusProductInfo = callback.GetProductInfo(out productInfo);
            // The same rule applies to product information; a null productInfo with an OK status
            // only drops the Generated by line on the info sheet.
            if (statusProductInfo != ExportResultStatus.OK)
            {
                // writting into log file
                Trace.WriteLine("GetProductInfo ERROR.");
                Trace.WriteLine(Convert.ToString(statusProductInfo));
                String errorMsg = "GetProductInfo ERROR. statusProductInfo is " + Convert.ToString(statusProductInfo) + ".";
                throw new Exception(errorMsg);
            }

            // Properties and Features
            ExportResultStatus propertyStatus = ExportResultStatus.OK;
            ReportTreeNode featureInfoTree = null;
            ReportTreeNode storageCatalogTree = null;
            ReportProperties propertyInfoTree = null;
            ExportResultStatus status;
            string devTitle = string.Empty;
            ExportResultStatus featureStatus = ExportResultStatus.OK;
            // The callback acts as a cursor: every pass asks for the next storage catalog,
            // property set, device title and feature. The loop ends at the first GetProperty
            // status that is not OK. The storage catalog is still requested on that final pass, so
            // a catalog returned then is kept even though no property came with it.
            do
            {
                // getting StorageCatalog data
                status = callback.GetStorageCatalog(out storageCatalogTree);
                // Catalogs are collected independently of the property and feature results of the
                // same pass.
                if (status == ExportResultStatus.OK && storageCatalogTree != null)
                {
                    caseStorages.Add(storageCatalogTree);
                }

                // getting property and features
                propertyStatus = callback.GetProperty(out propertyInfoTree);
                callback.GetDeviceTitle(out devTitle);

                if (propertyStatus == ExportResultStatus.OK)
                {
                    // add ReportProperties
                    if (propertyInfoTree != null)
                    {
                        properties.Add(propertyInfoTree);
                    }
                    // getting data
                    featureStatus = callback.GetFeature(out featureInfoTree);
                    // A feature is recorded only when its status is OK and it is non-null.
                    // Otherwise the status is logged and the loop still moves on to the next
                    // property.
                    if (featureStatus == ExportResultStatus.OK && featureInfoTree != null)
                    {
                        // set property information tree as feature node
                        if (propertyInfoTree != null)
                        {
                            // Links the property set to its feature node so the pair travels
                            // together as one dictionary key.
                            featureInfoTree.Property = propertyInfoTree;
                        }
                        // add reportFeatureTree
                        features.Add(featureInfoTree, devTitle);
                    }
                    else
                    {
                        Trace.WriteLine("Proceed: ExportResultStatus != OK");
                        Trace.WriteLine(Convert.ToString(featureStatus));
                    }
                }
            }
            while (propertyStatus == ExportResultStatus.OK);

            //  Получаем информацию о закладках
            ReportTreeNode bookmarkNode = null;
            // The status of GetBookmarks is not checked. The node it returns is added as the last
            // feature entry, under the localized bookmarks title.
            callback.GetBookmarks(out bookmarkNode);
            features.Add(bookmarkNode, resourceManager_.GetString("Report.Bookmarks.Title"));

            // Declared outside the try so the finally block can release it even if a fill step
            // fails.
            Microsoft.Office.Interop.Excel.Worksheet caseInfoSheet = null;
            // The storage and feature steps each insert sheets after a running lastSheetName that
            // starts at the info sheet. As a result, feature sheets end up directly after the info
            // sheet and ahead of the storage sheets. Activating the info sheet at the end leaves
            // it as the active sheet when the workbook is saved.
            try
            {
                // create a sheet
                caseInfoSheet = (Microsoft.Office.Interop.Excel.Worksheet)objBook.ActiveSheet;
                // The text format "@" on the whole sheet makes Excel keep written values as text
                // instead of converting them to numbers or dates; every new sheet below gets the
                // same format.
                caseInfoSheet.Cells.NumberFormat = "@";

                //First page: with all infornmation about device
                FillInfoSheet(caseInfoSheet, caseInfo, productInfo, properties);

                // Цикл по каточке
                FillCaseStorageSheet(objBook, caseInfoSheet, caseStorages);

                // Цикл по функциям
                CreateFeatureSheets(objBook, caseInfoSheet, features);

                // select first page
                caseInfoSheet.Activate();
            }
            catch (Exception exc)
            {
                // writting into log file
                Trace.WriteLine("Proceed: ERROR.");
                Trace.WriteLine(exc.Message);
                Trace.WriteLine(exc.StackTrace);
                throw;
            }
            finally
            {
                // Released here; the workbook itself is released separately in Generate.
                if (caseInfoSheet != null)
                {
                    Marshal.ReleaseComObject(caseInfoSheet);
                    caseInfoSheet = null;
                }
            }
        }

        /// <summary>
        /// Отображения Таблици CaseStorages  в графическом формате
        /// </summary>
        /// <param name="objBook">Рабочий лисбук</param>
        /// <param name="caseInfoSheet"></param>
        /// <param name="caseStorages"></param>
        private void FillCaseStorageSheet(Microsoft.Office.Interop.Excel.Workbook objBook, Microsoft.Office.Interop.Excel.Worksheet caseInfoSheet, List<ReportTreeNode> caseStorages)
        {
            try
            {
                // Each new sheet goes after the previous one, starting from the info sheet, so the
                // storage sheets keep the order of caseStorages.
                string lastSheetName = caseInfoSheet.Name;
                Microsoft.Office.Interop.Excel.Worksheet currentSheet = caseInfoSheet;
                foreach (ReportTreeNode node in caseStorages)
                {
                    // create a sheet
                    currentSheet = (Microsoft.Office.Interop.Excel.Worksheet)objBook.Sheets.Add(missing_,
                        (Microsoft.Office.Interop.Excel.Worksheet)objBook.Sheets[lastSheetName],
                        1, XlSheetType.xlWorksheet);
                    
                    currentSheet.Cells.NumberFormat = "@";
                    // Sheets.Add activates the new sheet, so ActiveWindow refers to it here; the
                    // freeze panes set in FillGridInExcel rely on the same fact.
                    currentSheet.Application.ActiveWindow.DisplayGridlines = false;
                    // Every storage sheet asks for the same fixed name, so the second and later
                    // ones become Case Storage1, Case Storage2 and so on.
                    string sheetName = ValidateSheetName("Case Storage");
                    currentSheet.Name = sheetName;
                    lastSheetName = sheetName;

                    // Each storage node is expected to be a ReportTableNode. Its own title becomes
                    // the Name: header, while the sheet name stays fixed.
                    ReportTableNode grid = node as ReportTableNode;
                    string headerTitle = node.Title;

                    // Получаем Range нарисованной по данным таблицы
                    Microsoft.Office.Interop.Excel.Range currentGrid = FillGridInExcel(grid, headerTitle, currentSheet);
                    AddStyle(currentGrid, currentSheet);
                    // The range and the sheet are released at the end of each pass, so no COM
                    // reference outlives its iteration.
                    Marshal.ReleaseComObject(currentGrid);
                    currentGrid = null;

                    lastSheetName = currentSheet.Name;
                    Marshal.ReleaseComObject(currentSheet);
                    currentSheet = null;
                }
            }
            catch (Exception exc)
            {
                // writting into log file
                Trace.WriteLine("FillInfoSheet ERROR.");
                Trace.WriteLine(exc.Message);
                Trace.WriteLine(exc.StackTrace);
                throw;
            }
        }

        /// <summary>
        /// Заполнения сетки данными
        /// </summary>
        /// <param name="grid">Заполняемая сека</param>
        /// <param name="headerTitle">Tитл сетки</param>
        /// <param name="currentSheet">рабочий лист</param>
        private Microsoft.Office.Interop.Excel.Range FillGridInExcel(ReportTableNode grid, string headerTitle, Microsoft.Office.Interop.Excel.Worksheet currentSheet)
        {
            const int sheetDataShift = 2; // first row of the sheet data
            // Layout: the title pair sits in row 2, columns 2 and 3; column titles in row 4 from
            // column 3; values from row 5. For a table with 3 columns and 10 rows, the returned
            // range covers rows 4 to 14 and columns 3 to 5.
            int currentRow = sheetDataShift;

            // Рисуем заголовок
            currentSheet.Cells[currentRow, 2] = "Name:";
            currentSheet.Cells[currentRow, 3] = headerTitle;
            Microsoft.Office.Interop.Excel.Range title = currentSheet.get_Range(currentSheet.Cells[currentRow, 2], currentSheet.Cells[currentRow, 3]);
            title.Font.Bold = true;
            title.Font.Size = "16";

            // One blank row separates the title from the table.
            currentRow += 2;
            int tableStartRow = currentRow;

            // Добавляем первую строку
            for (int i = 3; i < grid.Columns.Count + 3; i++)
            {
                // Sheet column i holds grid column i - 3, so the table starts in column 3.
                currentSheet.Cells[currentRow, i] = grid.Columns[i - 3].Title;
            }
            currentRow += 1;
            int valuesStartRow = currentRow;

            foreach (ReportRow row in grid.Rows)
            {
                // Cells are placed by position in row.Values, so a row with more values than
                // grid.Columns extends past the returned range.
                int columnOffset = 3;
                foreach (ReportCell value in row.Values)
                {
                    // Date and time values are written as their string form after Unicode
                    // normalization to form C. Together with the sheet's text format, this keeps
                    // them from being converted by Excel.
                    if (value.Type == DS.DataType.Date || value.Type == DS.DataType.Time || value.Type == DS.DataType.DateTime)
                    {
                        string valueDateAndTimeString = value.ToString().Normalize();
                        currentSheet.Cells[currentRow, columnOffset] = valueDateAndTimeString;
                    }
                    else
                        currentSheet.Cells[currentRow, columnOffset] = value.ToString();

                    columnOffset++;
                }
                currentRow++;
            }

            // The range starts at the column-title row, so its first row is the header that
            // AddStyle formats. Its last row is tableStartRow plus the row count.
            Microsoft.Office.Interop.Excel.Range result = currentSheet.get_Range(
                currentSheet.Cells[tableStartRow, 3], 
                currentSheet.Cells[tableStartRow + grid.Rows.Count, 3 + grid.Columns.Count - 1]);
            // Selecting column 1 of the first value row and freezing panes there keeps rows 1 to
            // 4, the title and the column titles, in view while scrolling. This acts on the active
            // window, which shows this sheet.
            currentSheet.get_Range(currentSheet.Cells[tableStartRow + 1, 1], currentSheet.Cells[tableStartRow + 1, 1]).Select();
            currentSheet.Application.ActiveWindow.FreezePanes = true;

            return result;
        }

        /// <summary>
        /// Отображения не итемов в виде просмотра документов
        /// </summary>
        /// <param name="objBook">Рабочая книга</param>
        /// <param name="caseInfoSheet">рабочий</param>
        /// <param name="features">Дерево яфчеек</param>
        private void CreateFeatureSheets(Microsoft.Office.Interop.Excel.Workbook objBook, Microsoft.Office.Interop.Excel.Worksheet caseInfoSheet, Dictionary<ReportTreeNode, string> features)
        {
            // Starts at the info sheet, so the first feature sheet is inserted right after it.
            Microsoft.Office.Interop.Excel.Worksheet currentSheet = caseInfoSheet;
            string lastSheetName = caseInfoSheet.Name;
            try
            {
                // Цикл по функциям
                foreach (KeyValuePair<ReportTreeNode, string> feature in features)
                {
                    // Every child node of a feature becomes its own sheet, and all of them share
                    // this description as their Name: header.
                    string description = feature.Value;
                    foreach (ReportTreeNode node in feature.Key.Nodes)
                    {
                        // create a sheet
                        currentSheet = (Microsoft.Office.Interop.Excel.Worksheet)objBook.Sheets.Add(missing_, (Microsoft.Office.Interop.Excel.Worksheet)objBook.Sheets[lastSheetName], 1, XlSheetType.xlWorksheet);
                        currentSheet.Cells.NumberFormat = "@";
                        // Присвоим валидное имя листу
                        string result = ValidateSheetName(node.Title);
                        currentSheet.Name = result;
                        // Set after Sheets.Add has made this sheet active, so it hides the
                        // gridlines on this sheet.
                        currentSheet.Application.ActiveWindow.DisplayGridlines = false;

                        // Берем собственно таблицу
                        ReportTableNode grid = node as ReportTableNode;

                        // Получаем Range нарисованной по данным таблицы
                        Microsoft.Office.Interop.Excel.Range currentGrid = FillGridInExcel(grid, description, currentSheet);
                        currentGrid.Select();
                        AddStyle(currentGrid, currentSheet);
                        Marshal.ReleaseComObject(currentGrid);
                        currentGrid = null;

                        lastSheetName = currentSheet.Name;
                        Marshal.ReleaseComObject(currentSheet);
                        currentSheet = null;
                    }
                }
            }
            catch (Exception exc)
            {
                // writting into log file
                Trace.WriteLine("CreateFeatureSheets ERROR.");
                Trace.WriteLine(exc.Message);
                Trace.WriteLine(exc.StackTrace);
                throw;

            }
            finally
            {
                // Releases whatever sheet currentSheet still refers to; after a failure inside the
                // loop, that is the sheet that was being filled.
                if (currentSheet != null)
                {
                    Marshal.ReleaseComObject(currentSheet);
                    currentSheet = null;
                }
            }
        }

        /// <summary>
        /// Проверям имя на корректность
        /// </summary>
        /// <param name="gridTitle">Имя</param>
        /// <returns>Коррект имя</returns>
        private string ValidateSheetName(string gridTitle)
        { // Нельзя исп-ть в имени страниц excel: "\", "/", "*", "[", "]", ":", "?" или не может быть пуст
            char[] incorrectSymbols = { '/', '*', ':', '\\', '?', '[', ']' };
            string result = gridTitle;
            // Truncation happens before the lookup, so two long titles sharing their first 28
            // characters count as the same name.
            if (result.Length > sheetNameSize_)
                result = gridTitle.Substring(0, sheetNameSize_);
            int count = 1;
            // The lookup is case-insensitive through ToUpper. A hit bumps the stored count and
            // appends the previous count as a suffix: Contacts seen once becomes Contacts1, then
            // Contacts2 on the next call. Each suffixed result is registered by the recursive
            // call, and if it is already taken it gets suffixed again, as in Contacts11.
            if (sheetNames_.TryGetValue(result.ToUpper(), out count))
            {
                sheetNames_.Remove(result.ToUpper());
                sheetNames_.Add(result.ToUpper(), ++count);
                // numSize is the digit count of the suffix. It shortens a full-length name so that
                // name plus suffix stays at sheetNameSize_.
                int numSize = Convert.ToString(count - 1).Length;
                if (result.Length == sheetNameSize_)
                    result = gridTitle.Substring(0, sheetNameSize_ - numSize);
                result = result + (count - 1);
                result = ValidateSheetName(result);
            }
            else
            {
                // First use of a name: it is registered with count 1 and returned unchanged.
                count = 1;
                sheetNames_.Add(result.ToUpper(), count);
            }
            // A title that is empty or holds a character the spreadsheet rejects in sheet names
            // falls back to a fixed localized name, registered like any other.
            if (result.IndexOfAny(incorrectSymbols) != -1 || result.Length == 0)
                return ValidateSheetName(resourceManager_.GetString("ReportExcel.ErrorInTitle.UnknownFeature"));
            // The returned name is already registered; callers assign it directly to
            // Worksheet.Name.
            return result;
        }

        /// <summary>
        ///  делает таблицу красивой для восприятия
        /// </summary>
        /// <param name="currentGrid">Грид</param>
        /// <param name="currentSheet">рабочий</param>
        private void AddStyle(Microsoft.Office.Interop.Excel.Range currentGrid, Microsoft.Office.Interop.Excel.Worksheet currentSheet)
        {
            // AutoFit runs first, so the width cap later only narrows columns whose fitted width
            // exceeds headerEtalonWidth_.
            currentGrid.Columns.AutoFit();

            // Обрамление области данных
            currentGrid.BorderAround(
                XlLineStyle.xlContinuous,
                XlBorderWeight.xlThin,
                XlColorIndex.xlColorIndexAutomatic,
                XlColorIndex.xlColorIndexAutomatic);
            // The trace lines after each step leave the last completed border step in the log.
            Trace.WriteLine("Sheet - " + currentSheet.Name + ":");
            Trace.WriteLine("     BorderAround done.");

            // Внутренние границы
            currentGrid.Borders[XlBordersIndex.xlInsideVertical].LineStyle = XlLineStyle.xlContinuous;
            Trace.WriteLine("     InsideVertical.LineStyle done.");
            // Inner lines are continuous hairlines, lighter than the thin outer border.
            currentGrid.Borders[XlBordersIndex.xlInsideVertical].Weight = XlBorderWeight.xlHairline;
            currentGrid.Borders[XlBordersIndex.xlInsideHorizontal].LineStyle = XlLineStyle.xlContinuous;
            Trace.WriteLine("     InsideHorizontal.LineStyle done.");
            currentGrid.Borders[XlBordersIndex.xlInsideHorizontal].Weight = XlBorderWeight.xlHairline;

            // Формат заголовка данных
            for (int i = 0; i < currentGrid.Columns.Count; ++i)
            {
                Microsoft.Office.Interop.Excel.Range headerCell = currentSheet.get_Range(
                    currentSheet.Cells[currentGrid.Row, currentGrid.Column + i],
                    currentSheet.Cells[currentGrid.Row, currentGrid.Column + i]);
                headerCell.BorderAround(
                    XlLineStyle.xlContinuous,
                    XlBorderWeight.xlThin,
                    XlColorIndex.xlColorIndexAutomatic,
                    XlColorIndex.xlColorIndexAutomatic);
                headerCell.Font.Bold = true;
                try
                {
                    // A failure while setting the fill colour is swallowed, leaving that header
                    // cell unfilled while the rest of the styling continues.
                    headerCell.Interior.Color = yellowColor_;
                }
                catch (Exception)
                { }
                // ColumnWidth read through one cell is its column's width, so setting it here caps
                // the whole column.
                double currentWidth = headerCell.ColumnWidth;
                if (currentWidth > headerEtalonWidth_)
                    headerCell.ColumnWidth = headerEtalonWidth_;
            }
            // Wrapping lets text in capped columns grow the row height instead of running past the
            // column edge.
            currentGrid.WrapText = true;
        }

        /// <summary>
        /// заполнение первой вкладки
        /// </summary>
        /// <param name="caseInfoSheet">рабочий</param>
        /// <param name="caseInfo">Данные о доп информации</param>
        /// <param name="productInfo">Данные о продукте</param>
        /// <param name="deviceProperties">Краткие имформации об девайсах</param>
        private void FillInfoSheet(Microsoft.Office.Interop.Excel.Worksheet caseInfoSheet, DS.CaseInfo caseInfo, DS.ProductInfo productInfo, List<ReportProperties> deviceProperties)
        {
            try
            {
                // This is the first name registered in each report, so it stays Case Information;
                // the same name is then written as the page title.
                caseInfoSheet.Name = ValidateSheetName("Case Information");
                // The info sheet is the active sheet of the new workbook, so ActiveWindow applies
                // to it.
                caseInfoSheet.Application.ActiveWindow.DisplayGridlines = false;

                // отступы ячеек в книге
                int rowCountDropper = 2; // количество пустых строк сверху
                int columnCountDropper = 3; // количество пустых столбцов слева

                // временное сохранение для отступов в будущем
                int shiftRow = rowCountDropper;
                int shiftColumn = columnCountDropper;

                // Формирование полной  информации(о продукте и устройстве)
                if (caseInfo != null)
                {
                    caseInfoSheet.Cells[rowCountDropper, columnCountDropper] = caseInfoSheet.Name;
                    Microsoft.Office.Interop.Excel.Range header = caseInfoSheet.get_Range(caseInfoSheet.Cells[rowCountDropper, columnCountDropper], caseInfoSheet.Cells[rowCountDropper, columnCountDropper]);
                    header.Select();
                    header.Font.Bold = true;
                    header.Font.Size = "16";

                    // Rows from here on hold the case fields; rowCountDropper keeps this value for
                    // the border range drawn later.
                    rowCountDropper += 2;

                    // Начало сетки с данными о продукте и устройстве
                    int cellPosition = 0;
                    caseInfoSheet.Cells[rowCountDropper + cellPosition, columnCountDropper] = resourceManager_.GetString("WizardCaseInfo.CaseInfo.CaseNumber");
                    caseInfoSheet.Cells[rowCountDropper + cellPosition, columnCountDropper + 1] = caseInfo.CASE_NUMBER;
                    ++cellPosition;
                    caseInfoSheet.Cells[rowCountDropper + cellPosition, columnCountDropper] = resourceManager_.GetString("WizardCaseInfo.CaseInfo.PropertyEvidenceNumber");
                    caseInfoSheet.Cells[rowCountDropper + cellPosition, columnCountDropper + 1] = caseInfo.EVIDENCE_NUMBER;
                    ++cellPosition;
                    caseInfoSheet.Cells[rowCountDropper + cellPosition, columnCountDropper] = resourceManager_.GetString("WizardCaseInfo.CaseInfo.DeviceInfo");
                    caseInfoSheet.Cells[rowCountDropper + cellPosition, columnCountDropper + 1] = caseInfo.DEVICE_INFORMATION;
                    ++cellPosition;
                    caseInfoSheet.Cells[rowCountDropper + cellPosition, columnCountDropper] = resourceManager_.GetString("WizardCaseInfo.CaseInfo.CompanyAgency");
                    caseInfoSheet.Cells[rowCountDropper + cellPosition, columnCountDropper + 1] = caseInfo.COMPANY;
                    ++cellPosition;
                    caseInfoSheet.Cells[rowCountDropper + cellPosition, columnCountDropper] = resourceManager_.GetString("WizardCaseInfo.CaseInfo.Examiner");
                    caseInfoSheet.Cells[rowCountDropper + cellPosition, columnCountDropper + 1] = caseInfo.EXAMINER;
                    ++cellPosition;
                    caseInfoSheet.Cells[rowCountDropper + cellPosition, columnCountDropper] = resourceManager_.GetString("WizardCaseInfo.CaseInfo.Address1");
                    caseInfoSheet.Cells[rowCountDropper + cellPosition, columnCountDropper + 1] = caseInfo.ADDRESS1;
                    ++cellPosition;
                    caseInfoSheet.Cells[rowCountDropper + cellPosition, columnCountDropper] = resourceManager_.GetString("WizardCaseInfo.CaseInfo.Address2");
                    caseInfoSheet.Cells[rowCountDropper + cellPosition, columnCountDropper + 1] = caseInfo.ADDRESS2;
                    ++cellPosition;
                    caseInfoSheet.Cells[rowCountDropper + cellPosition, columnCountDropper] = resourceManager_.GetString("WizardCaseInfo.CaseInfo.City");
                    caseInfoSheet.Cells[rowCountDropper + cellPosition, columnCountDropper + 1] = caseInfo.CITY;
                    ++cellPosition;
                    caseInfoSheet.Cells[rowCountDropper + cellPosition, columnCountDropper] = resourceManager_.GetString("WizardCaseInfo.CaseInfo.State");
                    caseInfoSheet.Cells[rowCountDropper + cellPosition, columnCountDropper + 1] = caseInfo.STATE;
                    ++cellPosition;
                    caseInfoSheet.Cells[rowCountDropper + cellPosition, columnCountDropper] = resourceManager_.GetString("WizardCaseInfo.CaseInfo.Zip");
                    caseInfoSheet.Cells[rowCountDropper + cellPosition, columnCountDropper + 1] = caseInfo.ZIP;
                    ++cellPosition;
                    caseInfoSheet.Cells[rowCountDropper + cellPosition, columnCountDropper] = resourceManager_.GetString("WizardCaseInfo.CaseInfo.Country");
                    caseInfoSheet.Cells[rowCountDropper + cellPosition, columnCountDropper + 1] = caseInfo.COUNTRY;
                    ++cellPosition;
                    caseInfoSheet.Cells[rowCountDropper + cellPosition, columnCountDropper] = resourceManager_.GetString("WizardCaseInfo.CaseInfo.Phone");
                    caseInfoSheet.Cells[rowCountDropper + cellPosition, columnCountDropper + 1] = caseInfo.PHONE;
                    ++cellPosition;
                    caseInfoSheet.Cells[rowCountDropper + cellPosition, columnCountDropper] = resourceManager_.GetString("WizardCaseInfo.CaseInfo.Fax");
                    caseInfoSheet.Cells[rowCountDropper + cellPosition, columnCountDropper + 1] = caseInfo.FAX;
                    ++cellPosition;
                    caseInfoSheet.Cells[rowCountDropper + cellPosition, columnCountDropper] = resourceManager_.GetString("WizardCaseInfo.CaseInfo.Email");
                    caseInfoSheet.Cells[rowCountDropper + cellPosition, columnCountDropper + 1] = caseInfo.EMAIL;
                    ++cellPosition;
                    caseInfoSheet.Cells[rowCountDropper + cellPosition, columnCountDropper] = resourceManager_.GetString("WizardCaseInfo.CaseInfo.ExaminerInfo");
                    caseInfoSheet.Cells[rowCountDropper + cellPosition, columnCountDropper + 1] = caseInfo.EXAMINERINFO;
                    // After the last pair, the Devices: heading is placed at row 4 plus
                    // caseInfo.SubItemsCount plus 1, not after cellPosition. Its spacing therefore
                    // follows SubItemsCount rather than the fifteen rows written above.
                    ++cellPosition;


                    // итоговый нижний отступ
                    shiftRow = rowCountDropper + caseInfo.SubItemsCount + 1;
                }

                // заголовок вкладки о устройствах
                caseInfoSheet.Cells[shiftRow, shiftColumn] = "Devices:";
                Microsoft.Office.Interop.Excel.Range tableHeader = caseInfoSheet.get_Range(caseInfoSheet.Cells[shiftRow, shiftColumn], caseInfoSheet.Cells[shiftRow, shiftColumn]);
                tableHeader.Select();
                tableHeader.Font.Bold = true;
                tableHeader.Font.Size = "16";
                // Device blocks start two rows below the Devices: heading.
                shiftRow += 2;

                // Начало сетки с данными об устройстве
                List<Microsoft.Office.Interop.Excel.Range> deviceRanges = new List<Range>(); // списдок всех ячеек возьмем потом для проставления красивых границ
                // отображаем всю (от одной подкаточки = фиче) информацию об устройстве
                for (int currentDeviceNumber = 0; currentDeviceNumber < deviceProperties.Count; ++currentDeviceNumber)
                {
                    // берем каждую строчку (обычно здесь только property, но буду брать всю колленцию)
                    int unitPosition = 0;
                    // Each property set is drawn as a block using only the first two values of
                    // each row, label then value, so every row needs at least two values.
                    List<ReportRow> rows = deviceProperties[currentDeviceNumber].Rows;
                    foreach (ReportRow row in rows)
                    {
                        caseInfoSheet.Cells[shiftRow + unitPosition, shiftColumn] = row.Values[0].ToString();
                        caseInfoSheet.Cells[shiftRow + unitPosition, shiftColumn + 1] = row.Values[1].ToString();
                        unitPosition++;
                    }
                    Microsoft.Office.Interop.Excel.Range currentProjectInfo = caseInfoSheet.get_Range(
                                                                             caseInfoSheet.Cells[shiftRow, shiftColumn],
                                                                             caseInfoSheet.Cells[shiftRow + rows.Count - 1, shiftColumn + 1]);
                    // Ranges are collected here and styled only after AutoFit, so the borders and
                    // width caps see fitted columns.
                    deviceRanges.Add(currentProjectInfo);
                    // Two blank rows separate device blocks: a 3-row block starting at row 4
                    // covers rows 4 to 6, and the next block starts at row 9.
                    shiftRow += rows.Count + 2;

                } // достаточно устройств

                // bottom select
                int rowPosition = shiftRow - 1;

                // правая черта
                int columnPosition = shiftColumn;

                // указание о том, кем сделана данная выгрузка
                if (productInfo != null)
                {
                    // The credit line goes one row above the next free block start. After a last
                    // block ending at row 6 it lands in row 8; with no devices it sits in the row
                    // right below the Devices: heading.
                    string stringAboutReportAuthor = "Generated by " + productInfo.ProductName + " " + productInfo.ProductVersion;
                    caseInfoSheet.Cells[rowPosition, columnPosition] = stringAboutReportAuthor;
                }

                // AutoFit over the used range sizes the columns for every title, label, value and
                // the credit line before any width cap is applied.
                Microsoft.Office.Interop.Excel.Range currentPage = caseInfoSheet.UsedRange; // берем всю (пустую) страничку
                currentPage.Columns.AutoFit();
                
                // добавляем красоту только, если карта не пустая
                if (caseInfo != null)
                {
                    // The border spans SubItemsCount rows from row 4, the same count that set the
                    // position of the Devices: heading.
                    Microsoft.Office.Interop.Excel.Range caseHeader = caseInfoSheet.get_Range(caseInfoSheet.Cells[rowCountDropper, columnCountDropper], caseInfoSheet.Cells[rowCountDropper + caseInfo.SubItemsCount - 1, columnCountDropper + 1]);
                    caseHeader.Select();
                    DrawPropertyGrid(caseHeader, caseInfoSheet);
                }
                foreach (Microsoft.Office.Interop.Excel.Range currentProjectInfo in deviceRanges)
                    DrawPropertyGrid(currentProjectInfo, caseInfoSheet);
            }
            catch (Exception exc)
            {
                
                Trace.WriteLine("FillInfoSheet ERROR.");
                Trace.WriteLine(exc.Message);
                Trace.WriteLine(exc.StackTrace);
                throw;
            }
        }

        /// <summary>
        /// Делает таблицу красивой для восприятя при предп просмтре
        /// </summary>
        /// <param name="caseInfoRange">Текущая сетка</param>
        /// <param name="currentSheet">Рабочий лист</param>
        private void DrawPropertyGrid(Microsoft.Office.Interop.Excel.Range caseInfoRange, Microsoft.Office.Interop.Excel.Worksheet currentSheet)
        {
            // Expects a two-column range, labels in column one and values in column two. The thin
            // outer border and inner hairlines match the table style of AddStyle.
            caseInfoRange.BorderAround(
                XlLineStyle.xlContinuous,
                XlBorderWeight.xlThin,
                XlColorIndex.xlColorIndexAutomatic,
                XlColorIndex.xlColorIndexAutomatic);

            caseInfoRange.Borders[XlBordersIndex.xlInsideVertical].LineStyle = XlLineStyle.xlContinuous;
            caseInfoRange.Borders[XlBordersIndex.xlInsideVertical].Weight = XlBorderWeight.xlHairline;
            caseInfoRange.Borders[XlBordersIndex.xlInsideHorizontal].LineStyle = XlLineStyle.xlContinuous;
            caseInfoRange.Borders[XlBordersIndex.xlInsideHorizontal].Weight = XlBorderWeight.xlHairline;

            // rowsCount is the offset from the first row to the last, for example 4 for a 5-row
            // range. It is used below to span the label and value columns.
            int rowsCount = 1;
            try
            {
                Trace.WriteLine("Columns counting");
                int columnsCount = caseInfoRange.Columns.Count;
                Trace.WriteLine("Rows counting");
                rowsCount = caseInfoRange.Rows.Count - 1;
                Trace.WriteLine("Rows count done.");
            }
            catch (Exception exc)
            {
                Trace.WriteLine("Row counting Error.");
                Trace.WriteLine(exc.Message, exc.StackTrace);
                throw;
            }

            Microsoft.Office.Interop.Excel.Range nameCell = currentSheet.get_Range(
                 currentSheet.Cells[caseInfoRange.Row, caseInfoRange.Column],
                 currentSheet.Cells[caseInfoRange.Row + rowsCount, caseInfoRange.Column]);
            Trace.WriteLine("Header range created.");
            // Only the label column is filled; the value column keeps its fitted width unless that
            // exceeds headerEtalonWidth_.
            nameCell.Interior.Color = yellowColor_;
            Trace.WriteLine("Color set.");
            Microsoft.Office.Interop.Excel.Range valueCell = currentSheet.get_Range(
                currentSheet.Cells[caseInfoRange.Row, caseInfoRange.Column + 1],
                currentSheet.Cells[caseInfoRange.Row + rowsCount, caseInfoRange.Column + 1]);
            Trace.WriteLine("Value range created.");
            double currentWidth = valueCell.ColumnWidth;
            if (currentWidth > headerEtalonWidth_)
                valueCell.ColumnWidth = headerEtalonWidth_;

            // Wrapping after the cap lets long values in a narrowed value column break across
            // lines.
            caseInfoRange.WrapText = true;
        }

        /// <summary>
        /// Создает CaseInfo
        /// </summary>
        /// <returns></returns>
        private DS.CaseInfo CreateCaseInfo()
        {
            return new DS.CaseInfo();
        }
    }
}
