using DmcLib.Threading;
using DriveWorksEZ.Base;
using DriveWorksEZ.Data;
using DriveWorksEZ.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml;
using System.Xml.Linq;

namespace DriveWorksEZ.Utilities.LegacyFileFormat
{
    /// <summary>
    /// Reads project files of the older layout: a DWEZProject root with the drive model, platform, user and
    /// properties as attributes, Parameter elements (Name, Value), Page and Subroutine elements holding Block
    /// elements (Number, X, Y, Comment, and Index or the Subroutine called) and Link elements (Source,
    /// SourcePort, Target, TargetPort; Target 0 is a subroutine's output block), and the BlockIndex table that
    /// turns the older block indexes into template block IDs.
    /// </summary>
    public static class LegacyFileManager
    {
        private const string Root = "DWEZProject";

        /// <summary>
        /// The BlockIndex table of the legacy file read last.
        /// </summary>
        private static Dictionary<int, int> blockIds = new Dictionary<int, int>();

        /// <summary>
        /// The name each older subroutine of the legacy file read last was loaded into (its new page's name,
        /// "SUBn"), by which the caller keys the subroutine IDs it gives LoadPage.
        /// </summary>
        private static Dictionary<string, string> subroutinePageNames = new Dictionary<string, string>();

        public static bool IsLegacyFile(string fileName)
        {
            using (var reader = XmlReader.Create(fileName))
            {
                return reader.MoveToContent() == XmlNodeType.Element && reader.Name == Root;
            }
        }

        /// <summary>
        /// Reads the project information and the page list, and puts the parameter values into the dictionary;
        /// each page keeps its older content as its serialized diagram, for LoadPage and LoadSubroutine.
        /// </summary>
        public static ProjectData Load(string fileName, Dictionary<string, int> parameters)
        {
            var root = XElement.Load(fileName);
            blockIds = root.Elements("BlockIndex").ToDictionary(b => (int)b.Attribute("Index"), b => (int)b.Attribute("Id"));
            subroutinePageNames = new Dictionary<string, string>();
            foreach (var parameter in root.Elements("Parameter"))
            {
                parameters[(string)parameter.Attribute("Name")] = (int)parameter.Attribute("Value");
            }

            var data = new ProjectData
            {
                ProjectInfo = new ProjectInfo
                {
                    DriveModel = (string)root.Attribute("DriveModel"),
                    SelectedPlatform = (string)root.Attribute("Platform"),
                    Directory = Path.GetDirectoryName(Path.GetFullPath(fileName)),
                    Properties = new ProjectProperties
                    {
                        UserID = (string)root.Attribute("UserID"),
                        SoftwareId = (int?)root.Attribute("SoftwareId"),
                        ScanTime = (int)root.Attribute("ScanTime")
                    }
                }
            };
            foreach (var element in root.Elements("Page").Concat(root.Elements("Subroutine")))
            {
                var name = (string)element.Attribute("Name");
                PageBase page = element.Name == "Page"
                    ? new Page(null, 0, 0, name)
                    : new SubroutinePage(null, 0, 0, name) { OutputType = Enum.Parse<PortType>((string)element.Attribute("OutputType")) };
                page.SerializedDiagram = element.ToString(SaveOptions.DisableFormatting);
                data.Pages.Add(page);
            }
            return data;
        }

        /// <summary>
        /// Puts the blocks and links of the named older page on the page; a block calling a subroutine is found
        /// through the name of the page its older subroutine was loaded into.
        /// </summary>
        public static void LoadPage(ProjectData data, string name, Page page, SynchronizedObservableCollection<TemplateBlock> templateBlocks, Dictionary<string, int> subroutineToIdMap)
        {
            var content = XElement.Parse(data.Pages.OfType<Page>().First(p => p.Name == name).SerializedDiagram);
            LoadBlocks(content, page, templateBlocks, b => b.Attribute("Subroutine") != null ? subroutineToIdMap[subroutinePageNames[(string)b.Attribute("Subroutine")]] : SearchForBlock((int)b.Attribute("Index")), null);
        }

        /// <summary>
        /// Puts the blocks and links of the named older subroutine on the subroutine page, whose output block is
        /// already there.
        /// </summary>
        public static void LoadSubroutine(ProjectData data, string name, SubroutinePage subroutinePage, SynchronizedObservableCollection<TemplateBlock> templateBlocks)
        {
            var content = XElement.Parse(data.Pages.OfType<SubroutinePage>().First(p => p.Name == name).SerializedDiagram);
            var output = subroutinePage.GetAllBlocks().First(b => b.TemplateBlock == subroutinePage.OutputBlock);
            subroutinePageNames[name] = subroutinePage.Name;
            LoadBlocks(content, subroutinePage, templateBlocks, b => SearchForBlock((int)b.Attribute("Index")), output);
        }

        /// <summary>
        /// The template block ID of an older block index, from the BlockIndex table of the legacy file read last;
        /// 0 (no block) for an index the table does not hold.
        /// </summary>
        public static int SearchForBlock(int index)
        {
            return blockIds.TryGetValue(index, out var id) ? id : 0;
        }

        private static void LoadBlocks(XElement content, PageBase page, IEnumerable<TemplateBlock> templateBlocks, Func<XElement, int> templateBlockId, BlockModel output)
        {
            var blocks = new Dictionary<int, BlockModel>();
            if (output != null)
            {
                blocks[0] = output;
            }
            foreach (var element in content.Elements("Block"))
            {
                var id = templateBlockId(element);
                var block = page.GraphSource.CreateBlockFromTemplate(templateBlocks.First(t => t.BlockId == id), new Point((double)element.Attribute("X"), (double)element.Attribute("Y")));
                block.UserComment = (string)element.Attribute("Comment");
                page.GraphSource.AddNode(block);
                blocks[(int)element.Attribute("Number")] = block;
            }
            foreach (var link in content.Elements("Link"))
            {
                page.GraphSource.AddLink(new BlockLinkModel(blocks[(int)link.Attribute("Source")], blocks[(int)link.Attribute("Target")],
                    (int)link.Attribute("SourcePort"), (int)link.Attribute("TargetPort")));
            }
        }
    }
}
