/*
 * Loads view layout settings from an XML document into one shared instance: a window title and two
 * trees of parameter groups, one for parameter data and one for live data. Initialize must run
 * before Singleton is read. It always replaces Singleton with a fresh, empty configuration and
 * fills it only if the document has a root. Each section is found as a child of the root, its
 * first Groups child holds the top-level groups, and CreateParameterTreeItem turns every element
 * beneath them into a tree item of the same shape.
 */
namespace CYRORIX
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Xml.Linq;
    using global::InstrumentManager.Contracts.ViewConfig;
    using InstrumentManager.Contracts;

    public class AppViewConfig
    {
        public const string ParamDataSection = "ParamData";
        public const string LiveDataSection = "LiveData";
        const string GroupsSection = "Groups";

        public string Title { get; set; }

        public ParameterGridViewConfig ParamData { get; }
        public ParameterGridViewConfig LiveData { get; }

        public static AppViewConfig Singleton;

        public AppViewConfig()
        {
            ParamData = new ParameterGridViewConfig();
            LiveData = new ParameterGridViewConfig();
        }

        public static void Initialize(XDocument document)
        {
            Singleton = new AppViewConfig();

            // A null document or one without a root still leaves a non-null, empty Singleton with
            // a null Title.
            if (document?.Root == null)
            {
                return;
            }

            var root = document.Root;
            Singleton.Title = root.Attribute("Title")?.Value;

            InitializeParamData(Singleton.ParamData, root, ParamDataSection);
            InitializeParamData(Singleton.LiveData, root, LiveDataSection);
        }

        private static void InitializeParamData(ParameterGridViewConfig item, XElement root, string section)
        {
            // Only the first matching section and its first Groups element are read. If either is
            // missing, the tree stays empty.
            var groups = root?.Elements(section).FirstOrDefault()?.Elements(GroupsSection).FirstOrDefault();
            if (groups == null)
            {
                return;
            }

            foreach (var group in groups.Elements())
            {
                item.Items.Add(CreateParameterTreeItem(group));
            }
        }

        private static ParameterTreeItem CreateParameterTreeItem(XElement element)
        {
            // The name attribute takes precedence over the element's tag. For example, <Motor
            // name="Drive"><Speed/></Motor> gives an item named Drive with one child named Speed.
            // Text content and other attributes are ignored.
            var name = element.Attribute("name")?.Value ?? element.Name.LocalName;
            var treeItem = new ParameterTreeItem
            {
                Name = name
            };

            // Recurses once per nesting level, so the tree is exactly as deep as the XML under
            // Groups.
            foreach (var el in element.Elements())
            {
                treeItem.Items.Add(CreateParameterTreeItem(el));
            }

            return treeItem;
        }

        public static CultureInfo LocalCulture { get; set; } = Conventions.Formatting.Default;
    }
}
