// Stand-in for Xceed AvalonDock's XmlLayoutSerializer: writes a DockingManager's layout as plain XML and
// reads it back. The format is this stand-in's own:
//   <LayoutRoot>
//     <RootPanel Orientation="Horizontal|Vertical">
//       <LayoutAnchorablePane>
//         <LayoutAnchorable Title="..." ContentId="..." />
//       </LayoutAnchorablePane>
//     </RootPanel>
//   </LayoutRoot>
// Contents are not written; on reading, each anchorable gets the content of the current layout's anchorable
// with the same ContentId, unless the LayoutSerializationCallback handler gives another.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Xml.Linq;

namespace Xceed.Wpf.AvalonDock.Layout.Serialization
{
    /// <summary>Raised for each anchorable read from a layout file.</summary>
    public class LayoutSerializationCallbackEventArgs : EventArgs
    {
        public LayoutSerializationCallbackEventArgs(LayoutAnchorable model, object previousContent)
        {
            Model = model;
            Content = previousContent;
        }

        /// <summary>The anchorable read from the file (Title and ContentId set).</summary>
        public LayoutAnchorable Model { get; }

        /// <summary>The content it will show; starts as the current content with the same ContentId.</summary>
        public object Content { get; set; }
    }

    public class XmlLayoutSerializer
    {
        private const string RootName = "LayoutRoot";
        private const string RootPanelName = "RootPanel";
        private const string PaneName = "LayoutAnchorablePane";
        private const string AnchorableName = "LayoutAnchorable";

        private readonly DockingManager _manager;

        public XmlLayoutSerializer(DockingManager manager)
        {
            _manager = manager ?? throw new ArgumentNullException(nameof(manager));
        }

        /// <summary>Raised for each anchorable while <see cref="Deserialize"/> reads a layout.</summary>
        public event EventHandler<LayoutSerializationCallbackEventArgs> LayoutSerializationCallback;

        /// <summary>Writes the manager's current layout.</summary>
        public void Serialize(TextWriter writer)
        {
            LayoutPanel rootPanel = _manager.Layout?.RootPanel;
            var document = new XDocument(new XElement(RootName, rootPanel == null ? null : new XElement(RootPanelName,
                new XAttribute("Orientation", rootPanel.Orientation),
                rootPanel.Children.Select(WritePane))));
            document.Save(writer);
        }

        private static XElement WritePane(LayoutAnchorablePane pane)
        {
            return new XElement(PaneName, pane.Children.Where(a => a != null).Select(a => new XElement(AnchorableName,
                a.Title == null ? null : new XAttribute("Title", a.Title),
                a.ContentId == null ? null : new XAttribute("ContentId", a.ContentId))));
        }

        /// <summary>Reads a layout file and makes it the manager's layout.</summary>
        public void Deserialize(string filepath)
        {
            XDocument document = XDocument.Load(filepath);
            XElement rootElement = document.Root;
            if (rootElement == null || rootElement.Name.LocalName != RootName)
                throw new InvalidDataException($"'{filepath}' is not a layout file: its root element is not <{RootName}>.");

            var currentContents = new Dictionary<string, object>();
            foreach (var pane in _manager.Layout?.RootPanel?.Children ?? Enumerable.Empty<LayoutAnchorablePane>())
                foreach (var anchorable in pane.Children)
                    if (anchorable?.ContentId != null && !currentContents.ContainsKey(anchorable.ContentId))
                        currentContents.Add(anchorable.ContentId, anchorable.Content);

            var layout = new LayoutRoot();
            XElement rootPanelElement = rootElement.Element(RootPanelName);
            if (rootPanelElement != null)
                layout.RootPanel = ReadPanel(rootPanelElement, currentContents);
            _manager.Layout = layout;
        }

        private LayoutPanel ReadPanel(XElement element, Dictionary<string, object> currentContents)
        {
            var panel = new LayoutPanel();
            string orientation = (string)element.Attribute("Orientation");
            if (orientation != null && Enum.TryParse(orientation, true, out Orientation parsed))
                panel.Orientation = parsed;

            foreach (XElement child in element.Elements(PaneName))
            {
                panel.Children.Add(ReadPane(child, currentContents));
            }
            return panel;
        }

        private LayoutAnchorablePane ReadPane(XElement element, Dictionary<string, object> currentContents)
        {
            var pane = new LayoutAnchorablePane();
            foreach (XElement anchorableElement in element.Elements(AnchorableName))
            {
                var model = new LayoutAnchorable
                {
                    Title = (string)anchorableElement.Attribute("Title"),
                    ContentId = (string)anchorableElement.Attribute("ContentId"),
                };
                object content = null;
                if (model.ContentId != null)
                    currentContents.TryGetValue(model.ContentId, out content);

                var args = new LayoutSerializationCallbackEventArgs(model, content);
                LayoutSerializationCallback?.Invoke(this, args);

                model.Content = args.Content;
                pane.Children.Add(model);
            }
            return pane;
        }
    }
}
