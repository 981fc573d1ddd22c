using System;
using System.IO;
using System.Xml;

using Model.Data;

namespace Export
{
    internal class ReportUtils
    {
        /// <summary>
        /// Returns -1 for a null document, so callers can tell that apart from a document with zero
        /// matches.
        /// </summary>
        public static int GetNodesCount(XmlDocument tempDoc, string nodeName)
        {
            if (null == tempDoc)
            {
                return -1;
            }

            int nodeCount = 0;
            XmlNode root = tempDoc.DocumentElement;
            RecurseXMLDocument(root, nodeName, ref nodeCount);

            return nodeCount;
        }

        /// <summary>
        /// Counts matching elements depth-first, following FirstChild and then NextSibling, with
        /// the count carried through all calls by ref.
        /// </summary>
        private static void RecurseXMLDocument(XmlNode root, string nodeName, ref int nodeCount)
        {

            if (null == root)
            {
                return;
            }

            // Siblings are walked in a loop, past text, comments and other non-element nodes;
            // only children are reached by recursion, so the stack grows with the depth alone.
            for (; null != root; root = root.NextSibling)
            {
                if (root is XmlElement)
                {
                    if (root.Name == nodeName)
                    {
                        nodeCount += 1;
                    }

                    if (root.HasChildNodes)
                    {
                        RecurseXMLDocument(root.FirstChild, nodeName, ref nodeCount);
                    }
                }
            }

        }

        public static XmlNode GetNodeByNumber(XmlNode rootElement, string nodeName, int nodeNumber)
        {
            int nodeIndex = 0;
            return RecurseXMLDocument(rootElement, nodeName, nodeNumber, ref nodeIndex);
        }

        /// <summary>
        /// Depth-first pre-order walk; nodeIndex counts matching elements seen so far and is shared
        /// through all recursive calls via ref.
        /// </summary>
        private static XmlNode RecurseXMLDocument(XmlNode rootElement, string nodeName, int nodeNumber, ref int nodeIndex)
        {
            XmlNode returnNode = null;

            if (null == rootElement)
            {
                return null;
            }

            // Siblings are walked in a loop, past non-element nodes, and children by recursion.
            for (; null != rootElement && null == returnNode; rootElement = rootElement.NextSibling)
            {
                if (rootElement is XmlElement)
                {
                    if (rootElement.Name == nodeName)
                    {
                        // nodeNumber is zero-based: 0 returns the first matching element in
                        // document order.
                        if (nodeIndex == nodeNumber)
                        {
                            returnNode = rootElement;
                        }
                        else
                        {
                            ++nodeIndex;
                        }
                    }

                    // Once a match is found the search stops descending and stops walking
                    // siblings, so later matches never advance nodeIndex.
                    if (rootElement.HasChildNodes && null == returnNode)
                    {
                        returnNode = RecurseXMLDocument(rootElement.FirstChild, nodeName, nodeNumber, ref nodeIndex);
                    }
                }
            }

            // Returns null when fewer than nodeNumber + 1 matching elements follow the start
            // node.
            return returnNode;
        }


        public static void DeleteNode(XmlDocument tempDoc, string nodeName)
        {
            if (null == tempDoc)
            {
                return;
            }

            XmlNode rootElement = tempDoc.DocumentElement;
            // SelectSingleNode takes an XPath relative to the root, and only the first match is
            // removed.
            XmlNode node = rootElement.SelectSingleNode(nodeName);
            if (null != node)
            {
                // RemoveChild only accepts a direct child of the root, so the path must select
                // one.
                rootElement.RemoveChild(node);
            }
        }

        /// <summary>
        /// Builds an HLinks element with back, first, two previous, current, two next, last and
        /// forward page links and appends it to the root. Page 1 is the base file, one level up
        /// from the pages' folder when there is one; page n &gt; 1 is "name(n).html".
        /// </summary>
        public static void InsertHyperLink(XmlDocument tempDoc, int currentPage, int maxPage, string htmlFile, string htmlDirName)
        {
            //get the base name of the html file if it is not specified by a path
            //if it contains a path remove the path from 'htmlFile' before apply this method
            // we need the name to assign it to the links properly.
            if (null == tempDoc)
            {
                return;
            }

            string baseHTMLFile = Path.GetFileNameWithoutExtension(htmlFile);
            string link = String.Empty;


            // Only page 1 lives outside the page folder, so its links need the folder prefix;
            // later pages link to their siblings by bare name.
            if (1 == currentPage && String.Empty != htmlDirName)
            {
                link = htmlDirName + "/" + baseHTMLFile;
            }
            else
            {
                link = baseHTMLFile;
            }

            // Page 1 is reached from the other pages one level up, out of their folder, if any.
            string firstPageHyp = (1 == currentPage || String.Empty == htmlDirName) ?
                baseHTMLFile + ".html" : "../" + baseHTMLFile + ".html";

            XmlNode root = tempDoc.DocumentElement;
            XmlElement htmlLinks = tempDoc.CreateElement("HLinks");

            //backward links
            string pageHyp = String.Empty;
            // Page 2 goes back to page 1, which is the base file (firstPageHyp, "../" only when
            // the pages go into a folder) rather than "name(1).html".
            if (2 == currentPage)
            {
                pageHyp = firstPageHyp;
            }
            else if (currentPage > 1)
            {
                pageHyp = link + "(" + (currentPage - 1).ToString() + ").html";
            }
            htmlLinks.AppendChild(createNode(tempDoc, "backHLink", pageHyp));

            //firstPage links
            htmlLinks.AppendChild(createNode(tempDoc,
                "firstPageIndex", "1"));
            htmlLinks.AppendChild(createNode(tempDoc, "firstPageHyp",
                firstPageHyp));


            //backPage1 links
            htmlLinks.AppendChild(createNode(tempDoc, "backPage1Index",
                (currentPage - 2 <= 1) ? "" : (currentPage - 2).ToString()));
            htmlLinks.AppendChild(createNode(tempDoc, "backPage1Hyp",
                (currentPage - 2 <= 1) ? "" : link + "(" + (currentPage - 2).ToString() + ").html"));


            //backPage2 links
            htmlLinks.AppendChild(createNode(tempDoc, "backPage2Index",
                (currentPage - 1 <= 1) ? "" : (currentPage - 1).ToString()));
            htmlLinks.AppendChild(createNode(tempDoc, "backPage2Hyp",
                (currentPage - 1 <= 1) ? "" : link + "(" + (currentPage - 1).ToString() + ").html"));


            //CurrentPage links: It is not directly a link, but a number witch represents the current page
            htmlLinks.AppendChild(createNode(tempDoc, "currentPageIndex",
                currentPage.ToString()));
            htmlLinks.AppendChild(createNode(tempDoc, "currentPageHyp",
                ((currentPage <= 1) ? firstPageHyp :
                link + "(" + (currentPage).ToString() + ").html")));


            //forwardPage1 links
            htmlLinks.AppendChild(createNode(tempDoc, "forwPage1Index",
                (currentPage + 1 >= maxPage) ? "" : (currentPage + 1).ToString()));
            htmlLinks.AppendChild(createNode(tempDoc, "forwPage1Hyp",
                (currentPage + 1 >= maxPage) ? "" : link + "(" + (currentPage + 1).ToString() + ").html"));


            //forwardPage2 links
            htmlLinks.AppendChild(createNode(tempDoc, "forwPage2Index",
                (currentPage + 2 >= maxPage) ? "" : (currentPage + 2).ToString()));
            htmlLinks.AppendChild(createNode(tempDoc, "forwPage2Hyp",
                (currentPage + 2 >= maxPage) ? "" : link + "(" + (currentPage + 2).ToString() + ").html"));


            //lastPage links
            htmlLinks.AppendChild(createNode(tempDoc, "lastPageIndex", maxPage.ToString()));
            // When maxPage is 1 the last page is page 1, the base file.
            htmlLinks.AppendChild(createNode(tempDoc, "lastPageHyp", (1 == maxPage) ? firstPageHyp :
                link + "(" + maxPage.ToString() + ").html"));


            //forward links
            htmlLinks.AppendChild(createNode(tempDoc, "forwHLink",
                (currentPage >= maxPage) ? "" : link + "(" +
                (currentPage + 1).ToString() + ").html"));


            //append HLinks Noe to Root
            root.AppendChild(htmlLinks);
        }

        /// <summary>
        /// Builds an element holding a single text child. An empty string still yields an empty
        /// text node, so every link element is always present.
        /// </summary>
        private static XmlNode createNode(XmlDocument tempDoc, string tempNode, string tempText)
        {
            //creates and/or adds a text node
            XmlElement htmlLink = tempDoc.CreateElement(tempNode);
            XmlText htmlLinkText = tempDoc.CreateTextNode(tempText);
            htmlLink.AppendChild(htmlLinkText);

            return htmlLink;
        }


    }
}
