/*
 * Turns a flat list of categories into nested ASP.NET TreeView nodes. Both public overloads end in
 * CreateTreeView; one takes the list as given, the other loads it for a portal through CategoryDB.
 * Categories whose ParentCategoryID is 0 become root nodes, and CreateChild then recurses down
 * through each node's children. Each node shows the category name, carries the category ID as its
 * value and has no select action.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.UI.WebControls;

namespace EvriRen.Modules.LanraVexNews.Categories
{
    /// <summary>
    /// Helper Class for Categories
    ///  </summary>
    public static class CategoryHelper
    { 

        #region Public Methods
        public static void CreateCategoryTreeView(TreeView treeView, List<Category> categoryList)
        {
            CreateTreeView(treeView, categoryList);
        }

        public static void CreateCategoryTreeView(TreeView treeView, int portalId)
        {
            List<Category> categoryList = CategoryDB.GetCategories(portalId);

            CreateTreeView(treeView, categoryList);
        }
        #endregion

        /// <summary>
        /// Creates the tree view.
        /// </summary>
        /// <param name="treeView">The tree view.</param>
        /// <param name="categoryList">The category list.</param>
        private static void CreateTreeView(TreeView treeView, List<Category> categoryList)
        {
            // Only ParentCategoryID 0 marks a root, so a category whose parent ID matches no
            // listed category is never reached and never appears in the tree.
            List<Category> tmpRootList =
                categoryList.Where(i => i.ParentCategoryID == 0).OrderBy(i => i.Position).ToList();

            foreach (var tmpRoot in tmpRootList)
            {
                TreeNode node = new TreeNode();
                {
                    node.Text = tmpRoot.CategoryName;
                    node.Value = tmpRoot.CategoryID.ToString();
                    node.SelectAction = TreeNodeSelectAction.None;
                }
                // The subtree is filled before the node is added, and the recursion ends only at
                // categories with no children, so parent links must not form a loop.
                CreateChild(node, tmpRoot.CategoryID, ref categoryList);
                treeView.Nodes.Add(node);
            }
            treeView.DataBind();
        }
        
        /// <summary>
        /// Creates the child nodes.
        /// </summary>
        /// <param name="parent">The parent TreeNode which receives the child nodes.</param>
        /// <param name="parentID">The parent ID.</param>
        /// <param name="xCatList">The category list.</param>
        private static void CreateChild(TreeNode parent, int parentID, ref List<Category> xCatList)
        {
            // Siblings are ordered by Position; equal positions keep their list order because
            // OrderBy is a stable sort.
            List<Category> tmpChildList =
                xCatList.Where(i => i.ParentCategoryID == parentID).OrderBy(i => i.Position).ToList();
            foreach (var tmpChild in tmpChildList)
            {
                TreeNode node = new TreeNode();
                {
                    node.Text = tmpChild.CategoryName;
                    node.Value = tmpChild.CategoryID.ToString();
                    node.SelectAction = TreeNodeSelectAction.None;
                }
                CreateChild(node, tmpChild.CategoryID, ref xCatList);
                parent.ChildNodes.Add(node);
            }
        }
    }
}
