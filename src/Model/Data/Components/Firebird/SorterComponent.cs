using System.Collections.Generic;
using Model.Data.Storage.Firebird;
using Model.Data.Firebird;
using Model.Data.Sorter;
using System.IO;
using Model.Services;
namespace Model.Data.Components.Firebird
{
    /// <summary>
    /// 
    /// </summary>
    public class SorterComponent : Model.Data.Components.SorterComponent
    {
        protected Model.Data.Storage.Firebird.StorageModel model_;
        protected List<Model.Data.Sorter.NodeLink> nodeLinks_ = new List<Model.Data.Sorter.NodeLink>();
        /// <summary>
        /// 
        /// </summary>
        /// <param name="model"></param>
        public SorterComponent(Model.Data.Storage.Firebird.StorageModel model)
        {
            model_ = model;
        }
        /// <summary>
        /// 
        /// </summary>
        public override void Commit()
        {
            if (isDirty_)
            {
                // Commit rewrites the whole classifier: everything is deleted first, then every
                // category and leaf node is inserted again with fresh IDs.
                FirebirdCaseWrapper.ClearSorter(model_);
                foreach (Model.Data.Sorter.Category category in categories_)
                {
                    // The category ID must be assigned before its nodes are written, since each
                    // node row refers to it.
                    category.ID = FirebirdCaseWrapper.AddSorterCategory(model_, category);
                    foreach (Model.Data.Sorter.NodeLink nodeLink in category.Nodes)
                    {
                        CommitNodesRecursive(nodeLink, category);
                    }
                }
                isDirty_ = false;
            }
        }
        /// <summary>
        /// 
        /// </summary>
        public override void Clear()
        {
            // Only the in-memory links are dropped; nothing is removed from the database until the
            // next Commit.
            foreach (Category category in this)
            {
                category.Nodes.Clear();
            }
            nodeLinks_.Clear();
            isDirty_ = true;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="thumbnailName"></param>
        /// <returns></returns>
        public override System.IO.Stream GetReadStream(string thumbnailName)
        {
            int selIndex = -1;
            // Loads node links on demand, as GetWriteStream does, when LoadData has not run.
            if (nodeLinks_.Count == 0)
            {
                FirebirdCaseWrapper.GetSorterItems(model_, ref nodeLinks_);
            }
            // The first match is taken, at any depth, as GetWriteStream finds it.
            NodeLink found = FindNode(nodeLinks_, thumbnailName);
            if (found != null)
            {
                selIndex = found.ID;
            }
            // An unknown thumbnail name yields an empty stream rather than null, so callers can
            // read without a null check.
            if (selIndex == -1)
            {
                return System.IO.Stream.Null;
            }
            return new SorterItemtStream(model_, selIndex, Binary.AccessMode.Read);
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="thumbnailName"></param>
        /// <returns></returns>
        public override Stream GetWriteStream(string thumbnailName)
        {
            // Loads node links on demand when LoadData has not run, so writing works on a fresh
            // component.
            if (nodeLinks_.Count == 0)
            {
                FirebirdCaseWrapper.GetSorterItems(model_, ref nodeLinks_);
            }
            foreach (NodeLink node in nodeLinks_)
            {
                if (thumbnailName == node.ThumbnailName)
                {
                    return new SorterItemtStream(model_, node.ID, Binary.AccessMode.Write);
                }
                // Sub-nodes are looked through at any depth.
                NodeLink sub = FindNode(node.SubNodes, thumbnailName);
                if (sub != null && thumbnailName == sub.ThumbnailName)
                {
                    return new SorterItemtStream(model_, sub.ID, Binary.AccessMode.Write);
                }
            }
            return System.IO.Stream.Null;
        }
        /// <summary>
        /// 
        /// </summary>
        public override void LoadData()
        {
            // Categories and links are read from the database only once; later calls just reattach
            // the cached links.
            if (categories_.Count == 0)
            {
                categories_ = FirebirdCaseWrapper.GetSorterCategories(model_);
                // Links loaded on demand by a stream are read again, not added twice.
                nodeLinks_.Clear();
                FirebirdCaseWrapper.GetSorterItems(model_, ref nodeLinks_);
                if (categories_.Count == 0)
                {
                    // An empty classifier in the database is replaced by the default category set.
                    LoadDefaultCategories();
                }
            }
            // A category gets each stored link once, however often LoadData runs: links are told
            // apart by their row ID, as a stream may have read them again as new objects.
            foreach (NodeLink nodeLink in nodeLinks_)
            {
                Category category = GetCategory(nodeLink.CategoryID);
                if (FindNode(category.Nodes, nodeLink.ID) == null)
                    category.Nodes.Add(nodeLink);
            }
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="model"></param>
        public void SetModel(Model.Data.Storage.Firebird.StorageModel model)
        {
            model_ = model;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public override List<BinaryObject> GetAllBinaries()
        {
            List<BinaryObject> objects = new List<BinaryObject>();
            FirebirdCaseWrapper.GetBinariesIdByType(model_, Meaning.BinaryData, ref objects);
            return objects;
        }
        /// <summary>
        /// 
        /// </summary>
        private void CommitNodesRecursive(NodeLink nodeLink, Model.Data.Sorter.Category category)
        {
            // Only leaf nodes are stored; a node with children gets no row or ID of its own.
            if (nodeLink.HasChildren)
            {
                foreach (NodeLink link in nodeLink.SubNodes)
                {
                    CommitNodesRecursive(link, category);
                }
            }
            else
            {
                nodeLink.ID = FirebirdCaseWrapper.AddSorterItem(model_, nodeLink, category);
            }
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="nodes"></param>
        /// <param name="thumbnailName"></param>
        /// <returns></returns>
        private NodeLink FindNode(List<NodeLink> nodes, string thumbnailName)
        {
            // Depth-first search; returns the first match in list order, or null when nothing
            // matches.
            NodeLink link = null;
            foreach (NodeLink node in nodes)
            {
                if (thumbnailName == node.ThumbnailName)
                {
                    return node;
                }
                link = FindNode(node.SubNodes, thumbnailName);
                if (link != null)
                {
                    return link;
                }
            }
            return link;
        }
        /// <summary>
        /// Depth-first search by row ID; null when no link has it.
        /// </summary>
        private NodeLink FindNode(List<NodeLink> nodes, int id)
        {
            foreach (NodeLink node in nodes)
            {
                NodeLink link = (node.ID == id) ? node : FindNode(node.SubNodes, id);
                if (link != null)
                {
                    return link;
                }
            }
            return null;
        }
    }
}
