/*
 * Turns one XML report into HTML through an XSL transform. When the report holds more than 100
 * Node items, it splits the output into several linked pages. SetConfiguration must run first,
 * because Generate reads only the XSL, XML and HTML paths it stores. For a large report, Generate
 * cuts the tree into page-sized copies with MakeXML and drops sections that belong only on the
 * first or last page. It then has FixBookmarkLinks point each link at the page file holding its
 * target, and saves, transforms and deletes one temporary XML file per page. Generate sets
 * htmlDirName_ and FixBookmarkLinks reads it.
 */
using System;
using System.Xml;

namespace Export
{
    /// <summary>
    /// Generates The Data strings reports
    /// </summary>
    class HTMLReportDS : Reports.IReport
    {
        /// <summary>
        /// xsl file fullname
        /// </summary>
        private string xslFile_ = string.Empty;
        /// <summary>
        /// xml file fullname
        /// </summary>
        private string xmlFile_ = string.Empty;
        /// <summary>
        /// html file fullname
        /// </summary>
        private string htmlFile_ = string.Empty;

        /// <summary>
        /// Sub-folder for the second and later pages, taken from the root's Link element; empty
        /// means those pages sit beside the main HTML file. It also decides whether first-page
        /// links need a "../" prefix.
        /// </summary>
        private string htmlDirName_ = string.Empty;


        /// <summary>
        /// creates instance
        /// </summary>
        public HTMLReportDS() : base()
        {
        }
		
		/// <summary>
		/// Interface for Generating Report procedure
		/// </summary>
        public void SetConfiguration(string xslFile, string xmlFile, string
                                     htmlFile, string configPath)
        {
            // These paths must be set before Generate, which derives every output and temporary
            // file name from them.
            xslFile_ = xslFile;
            xmlFile_ = xmlFile;
            htmlFile_ = htmlFile;
        }

        /// <summary>
        /// Generates Data Strings html report
        /// </summary>
        public void Generate()
        {
            // Page size in Node items: at or below this count one HTML file is written; above it,
            // ceil(itemCount / 100) files are written.
            int LINES_COUNT = 100; //Количество Data Strings на странице

            //////////////////////////////////////////////////////////////////////////
            //Получаем имена временных файлов
            string xmlTempFile = System.IO.Path.GetFileNameWithoutExtension(xmlFile_);
            string xmlDirectory = System.IO.Path.GetDirectoryName(xmlFile_);
            // Base path of the input XML without extension; each page's temporary XML is this base
            // plus "(n).xml", e.g. dir\report.xml gives dir\report(2).xml.
            string xmlTempNameWitoutExt = xmlDirectory + System.IO.Path.DirectorySeparatorChar + xmlTempFile;

            string htmlTempFile = System.IO.Path.GetFileNameWithoutExtension(htmlFile_);
            string htmlDirectory = System.IO.Path.GetDirectoryName(htmlFile_);
            // Same base for HTML; the first page is written as this base plus ".html", whatever
            // extension htmlFile_ had.
            string htmlTempNameWitoutExt = htmlDirectory + System.IO.Path.DirectorySeparatorChar + htmlTempFile;
            //////////////////////////////////////////////////////////////////////////

            XmlDocument tempDoc = new XmlDocument();
            // With no resolver, loading does not fetch external DTDs or entities referenced by the
            // report XML.
            tempDoc.XmlResolver = null;
            tempDoc.Load(xmlFile_);

            System.Xml.Xsl.XslTransform myXslTran = new System.Xml.Xsl.XslTransform();
            myXslTran.Load(xslFile_);

            string mainNodeName = "Nodes";
            string nodeName = "Node";
            int itemCount = ReportUtils.GetNodesCount(tempDoc, nodeName) - 1; //Количество Data Strings

            // These elements belong to tempDoc, not to any page copy; on the single-page path, and
            // for every page but the last, these are the elements FixBookmarkLinks rewrites.
            XmlNodeList bookmarkLinks = tempDoc.GetElementsByTagName("LinkItemID");

            // With page 1 of 1, FixBookmarkLinks takes its last-page branch, so found targets
            // become local "#id" anchors; the changed XML overwrites the input file before the
            // single transform.
            if (itemCount <= LINES_COUNT)//Если Data Strings меньше LINES_COUNT, то обычная генерация
            {
                FixBookmarkLinks(tempDoc, ref bookmarkLinks, 1, 1);
                tempDoc.Save(xmlFile_);
                myXslTran.Transform(xmlFile_, htmlFile_, null);
                return;
            }

            string directoryLinkName = "Link";
            htmlDirName_ = GetHtmlDirectory(tempDoc, directoryLinkName); //Какие файлы находятся в (например) Link
            string tempHtmlPath = string.Empty;

            if (htmlDirName_ == string.Empty) //Если в Link нет елементов, то не добавляем никакую директорию
            {
                tempHtmlPath = htmlTempNameWitoutExt;
            }
            else
            {
                tempHtmlPath = htmlDirectory + System.IO.Path.DirectorySeparatorChar +
                                htmlDirName_ + System.IO.Path.DirectorySeparatorChar +
                                htmlTempFile;
                // The sub-folder is created beside the main HTML file; CreateDirectory does
                // nothing if it already exists.
                System.IO.Directory.CreateDirectory(htmlDirectory + System.IO.Path.DirectorySeparatorChar + htmlDirName_);
            }

            // Ceiling division: 250 items give 250 / 100 + 1 = 3 files, 200 items give exactly 2.
            int filesCount = (itemCount % LINES_COUNT == 0) ? //Сколько файлов будет сгенерировано
                             itemCount / LINES_COUNT :
                             itemCount / LINES_COUNT + 1;

            int firstIndex = 0;
            int lastIndex = LINES_COUNT;

            XmlNode rootNode = tempDoc.DocumentElement;
            XmlNode mainNode = rootNode.SelectSingleNode(mainNodeName);

            for (int nodeCountNumber = 1; nodeCountNumber <= filesCount; nodeCountNumber++)
            {
                //////////////////////////////////////////////////////////////////////////
                //Находим ноды-разделители для генерации новых xml
                XmlNode startElement = ReportUtils.GetNodeByNumber(mainNode, nodeName, firstIndex);

                int lastElementIndex = lastIndex - 1;
                // The end marker is the node at lastIndex - 1, so with 250 items the pages use
                // indexes 0-99, 100-199 and 200-249.
                XmlNode endElement = ReportUtils.GetNodeByNumber(mainNode, nodeName, lastElementIndex);
                //////////////////////////////////////////////////////////////////////////
                //Генерируем xml
                bool startElementFound = false;
                bool endElementFound = false;

                XmlDocument tempXmlRaport = new XmlDocument();
                // Both flags must start false for each page, since MakeXML keeps nodes only after
                // seeing startElement and stops at endElement.
                startElementFound = false;
                endElementFound = false;

                XmlNode generatedNode = MakeXML(rootNode, startElement,
                                                endElement, ref startElementFound,
                                                ref endElementFound,
                                                nodeName, mainNodeName);
                // Copying OuterXml into a new document detaches the page, so the deletions below
                // leave tempDoc whole for later pages.
                tempXmlRaport.InnerXml = generatedNode.OuterXml;

                // Case information stays on the first page only.
                if (nodeCountNumber > 1)
                {
                    ReportUtils.DeleteNode(tempXmlRaport, "CaseInfos");
                }

                // Bookmarks and Attachments stay on the last page only, and there the link list is
                // re-read from the page copy so its own links are rewritten.
                if (nodeCountNumber < filesCount)
                {
                    ReportUtils.DeleteNode(tempXmlRaport, "Bookmarks");
                    ReportUtils.DeleteNode(tempXmlRaport, "Attachments");
                }
                else
                {
                    bookmarkLinks = tempXmlRaport.GetElementsByTagName("LinkItemID");
                }

                FixBookmarkLinks(tempXmlRaport, ref bookmarkLinks,
                                 nodeCountNumber, filesCount);

                ReportUtils.InsertHyperLink(tempXmlRaport, nodeCountNumber, filesCount,
                                                    htmlFile_, htmlDirName_);

                //////////////////////////////////////////////////////////////////////////
                //Преобразовываем
                string transformedXml = xmlTempNameWitoutExt + "(" + nodeCountNumber + ").xml";
                string transformedHtml = string.Empty;
                // Page 1 goes to the main HTML path and later pages to tempHtmlPath with the
                // number in brackets, e.g. report.html, then Link-folder\report(2).html.
                if (nodeCountNumber == 1)
                {
                    transformedHtml = htmlTempNameWitoutExt + ".html";
                }
                else
                {
                    transformedHtml = tempHtmlPath + "(" + nodeCountNumber + ").html";
                }

                // The transform reads from a file path, so the page is saved first and its
                // temporary file removed right after.
                tempXmlRaport.Save(transformedXml);
                myXslTran.Transform(transformedXml, transformedHtml, null);
                //////////////////////////////////////////////////////////////////////////
                //Удаляем лишнее
                System.IO.File.Delete(transformedXml);

                // Advance the window by 100 but clamp to itemCount: with 250 items lastIndex goes
                // 100, 200, 250.
                firstIndex = lastIndex;
                lastIndex = itemCount > lastIndex + LINES_COUNT ?
                            lastIndex + LINES_COUNT :
                            itemCount;
            }
        }

        /// <summary>
        /// Rewrites each link target for the page being built: the last page uses a local anchor,
        /// the first page the base file name (with "../" only when the pages go into a Link
        /// folder), and middle pages a numbered file name.
        /// </summary>
        private void FixBookmarkLinks(XmlDocument doc, ref XmlNodeList bookmarkLinks,
                                      int pageNumber, int filesCount)
        {
            XmlNode root = doc.DocumentElement;

            foreach (XmlNode bookmarkItem in bookmarkLinks)
            {
                string nodeId = bookmarkItem.InnerText;
                XmlNode bookmarkNode = null;
                // Ids containing "Row" are looked up as Row elements by RowID, all others as Node
                // elements by ItemID, anywhere in the document passed in.
                if (nodeId.Contains("Row"))
                {
                    bookmarkNode = root.SelectSingleNode("//Row[RowID='" + nodeId + "']");
                }
                else
                {
                    bookmarkNode = root.SelectSingleNode("//Node[ItemID='" + nodeId + "']");
                }

                // Example: htmlFile_ report.html, id 42, page 3 of 5 gives report(3).html#42. The
                // "../" is needed because pages after the first sit one folder below it when a
                // Link folder is used.
                if (bookmarkNode != null) //Bookmark Link found
                {
                    string htmlName = System.IO.Path.GetFileNameWithoutExtension(htmlFile_);

                    if (pageNumber == filesCount)
                    {
                        //даем ссылку просто на документ(т.е "#Хэш").
                        bookmarkItem.InnerText = "#" + bookmarkItem.InnerText;
                    }
                    else if (1 == pageNumber)
                    {
                        //ссылка на другой документ, а на этом оставляем ""
                        bookmarkItem.InnerText = (htmlDirName_ == string.Empty ? "" : "../") + htmlName + ".html#" + bookmarkItem.InnerText;
                    }
                    else
                    {
                        bookmarkItem.InnerText = htmlName + "(" + pageNumber + ").html#" + bookmarkItem.InnerText;
                    }
                }
                else //Bookmark Link not found
                {
                    // Text already holding "#" was rewritten on an earlier page and is kept; on
                    // the last page, a link matched on no page is emptied.
                    if (!bookmarkItem.InnerText.Contains("#"))
                    {
                        if (pageNumber == filesCount) //Последний файл
                        {
                            bookmarkItem.InnerText = string.Empty;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Получаем имя папки из которой будем брать html - это первый элемент в Link
        /// </summary>
        private string GetHtmlDirectory(XmlDocument tempDoc, string directoryLinkName)
        {
            // A null document or a root without a Link child yields an empty string, which
            // Generate treats as no sub-folder.
            if (tempDoc == null)
            {
                return string.Empty;
            }
            XmlNode rootNode = tempDoc.DocumentElement;

            // Only a direct child of the root named Link counts; its whole inner text becomes the
            // folder name.
            XmlNode hashCatalogLink = rootNode.SelectSingleNode(directoryLinkName);
            if (hashCatalogLink != null)
            {
                return hashCatalogLink.InnerText;
            }

            return string.Empty;
        }

        /// <summary>
        /// Генерируем новую xml - сохраняет все структуру начиная с одной ноды, кончая другой
        /// </summary>
        private XmlNode MakeXML(XmlNode rootElement, XmlNode startElement,
                                XmlNode endElement, ref bool startElementFound,
                                ref bool endElementFound, string nodeName, string nodesName)
        {
            // Deep copy of this node with its Node children stripped, so each level is rebuilt
            // only from the children chosen below. This node and every Node reached must have a
            // Nodes child, or currentNode is null and the loop throws.
            XmlNode generatedXMLNode = rootElement.Clone();
            XmlNode currentNode = generatedXMLNode.SelectSingleNode(nodesName);
            foreach (XmlNode ChildNode in currentNode.SelectNodes(nodeName))
            {
                currentNode.RemoveChild(ChildNode);
            }

            if (rootElement.Equals(startElement)) startElementFound = true;
            // The end node is kept but returned without its child Nodes, and the flag tells every
            // caller up the recursion to stop.
            if (rootElement.Equals(endElement))
            {
                endElementFound = true;
                return generatedXMLNode;
            }

            int numChildren = rootElement.SelectSingleNode(nodesName).SelectNodes(nodeName).Count;

            // Once the start has been seen, every child subtree is appended in document order
            // until the end is reached.
            if (startElementFound)
            {
                for (int nodeCount = 0; nodeCount < numChildren; nodeCount++)
                {
                    XmlNode curChild = rootElement.SelectSingleNode(nodesName).SelectNodes(nodeName).Item(nodeCount);

                    currentNode.AppendChild(MakeXML(curChild,
                                             startElement, endElement,
                                             ref startElementFound, ref endElementFound,
                                             nodeName, nodesName));

                    if (endElementFound)
                    {
                        return generatedXMLNode;
                    }
                }
            }
            else
            {
                // Before the start is seen, each child's copy is discarded unless the start turned
                // up inside it. Example: root children A and B with the start inside B drops A's
                // copy and keeps B's.
                for (int nodeCount = 0; nodeCount < numChildren; nodeCount++)
                {
                    XmlNode curChild = rootElement.SelectSingleNode(nodesName).SelectNodes(nodeName).Item(nodeCount);

                    currentNode.AppendChild(MakeXML(curChild,
                                             startElement, endElement,
                                             ref startElementFound, ref endElementFound,
                                             nodeName, nodesName));

                    if (!startElementFound)
                    {
                        foreach (XmlNode ChildNode in currentNode.SelectNodes(nodeName))
                        {
                            currentNode.RemoveChild(ChildNode);
                        }
                    }

                    if (startElementFound)
                    {
                        if (endElementFound)
                        {
                            return generatedXMLNode;
                        }
                    }
                }
            }
            // Reached when the end lies outside this subtree; if endElement never matches, the
            // copy runs to the end of the tree.
            return generatedXMLNode;
        }
    }
}
