using DriveWorksEZ.Base;
using DriveWorksEZ.Base.Serialize;
using DriveWorksEZ.Data;
using DriveWorksEZ.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace DriveWorksEZ.Utilities
{
    /// <summary>
    /// Reads and writes project files (.Q2DProj) and subroutine files (.Q2DSub) as XML; a page keeps its diagram
    /// as the XML the diagram saved.
    /// </summary>
    public static class FileManager
    {
        private const string ProjectRoot = "Q2DProject";
        private const string SubroutineExtension = ".Q2DSub";

        /// <summary>
        /// Writes the project file: project information, the pages with their diagrams (from serializedDiagrams,
        /// else the diagram the page still holds), the EEPROM backup and the download parameters; false when the
        /// file cannot be written.
        /// </summary>
        public static bool Save(string projectPath, ProjectInfo projectInfo, PageCollection pages, Dictionary<int, string> serializedDiagrams, string eepromData, DownloadParameters downloadParameters)
        {
            var root = new XElement(ProjectRoot, WriteProjectInfo(projectInfo),
                new XElement("Pages", pages.Select(p => WritePage(p, serializedDiagrams.TryGetValue(p.ID, out var diagram) ? diagram : p.SerializedDiagram))),
                eepromData == null ? null : new XElement("Eeprom", eepromData),
                Serialize(downloadParameters));
            try
            {
                root.Save(projectPath);
            }
            catch (IOException)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads a project file; the project's folder is the file's.
        /// </summary>
        public static ProjectData Load(string fileName)
        {
            var root = XElement.Load(fileName);
            var projectInfo = ReadProjectInfo(root.Element("ProjectInfo"));
            projectInfo.Directory = Path.GetDirectoryName(Path.GetFullPath(fileName));
            return new ProjectData
            {
                ProjectInfo = projectInfo,
                Pages = root.Element("Pages").Elements().Select(ReadPage).ToList(),
                EepromData = (string)root.Element("Eeprom"),
                DownloadParameters = Deserialize<DownloadParameters>(root.Element(nameof(DownloadParameters)))
            };
        }

        /// <summary>
        /// Writes the subroutine page to a subroutine file, marked as pro when its project's user is one; false when
        /// there is no subroutine page to write.
        /// </summary>
        public static bool SaveSubroutine(string subroutineFileName, string directory, ProjectInfo projectInfo, SubroutinePage subroutinePage, KeyValuePair<int, string> serializedDiagram, bool isProUser)
        {
            if (subroutinePage == null)
            {
                return false;
            }

            var element = WritePage(subroutinePage, serializedDiagram.Value ?? subroutinePage.SerializedDiagram);
            element.SetAttributeValue("Pro", isProUser);
            element.Save(Path.Combine(directory, subroutineFileName + SubroutineExtension));
            return true;
        }

        /// <summary>
        /// Reads a subroutine file into a subroutine page without a graph source; a pro file fails for a standard
        /// user.
        /// </summary>
        public static Result<SubroutinePage> LoadSubroutine(string subroutineFileName, string directory, ProjectInfo projectInfo, bool isProUser)
        {
            var element = XElement.Load(Path.Combine(directory, subroutineFileName + SubroutineExtension));
            if ((bool?)element.Attribute("Pro") == true && !isProUser)
            {
                return new Result<SubroutinePage> { MessageType = NotificationPopupType.ProFileAuthorizationFailed };
            }
            return new Result<SubroutinePage> { Success = true, ResultValue = (SubroutinePage)ReadPage(element) };
        }

        /// <summary>
        /// Points the diagram's subroutine output block (the block with an ID below -OutputBlockIdOffset) at the page's
        /// output block; subroutine blocks (negative IDs above it) stay as they are.
        /// </summary>
        public static string UpdateSubroutineDiagram(string diagram, SubroutinePage page)
        {
            var root = XElement.Parse(diagram);
            foreach (var info in BlockInfos(root).Where(i => (int)i.Attribute(BlocksGraphSource.BlockIdKey) < -SubroutinePage.OutputBlockIdOffset))
            {
                info.SetAttributeValue(BlocksGraphSource.BlockIdKey, page.OutputBlock.BlockId);
            }
            return root.ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// The IDs of the template blocks the diagram's blocks were made from, each once.
        /// </summary>
        public static IEnumerable<int> GetBlockIds(string diagram)
        {
            return BlockInfos(XElement.Parse(diagram)).Select(i => (int)i.Attribute(BlocksGraphSource.BlockIdKey)).Distinct();
        }

        /// <summary>
        /// Removes the blocks made from the given template blocks, and their connections, from the diagram.
        /// </summary>
        public static string RemoveMissingBlocks(string diagram, List<int> missingBlocks)
        {
            var root = XElement.Parse(diagram);
            var shapes = BlockInfos(root).Where(i => missingBlocks.Contains((int)i.Attribute(BlocksGraphSource.BlockIdKey))).Select(i => i.Parent).ToList();
            var shapeIds = shapes.Select(s => (string)s.Attribute("Id")).ToList();
            root.Elements("Connection")
                .Where(c => shapeIds.Contains((string)c.Attribute("Source")) || shapeIds.Contains((string)c.Attribute("Target")))
                .Remove();
            shapes.Remove();
            return root.ToString(SaveOptions.DisableFormatting);
        }

        private static XElement WriteProjectInfo(ProjectInfo info)
        {
            var properties = new XElement("Properties");
            properties.SetAttributeValue("SoftwareId", info.Properties.SoftwareId);
            properties.SetAttributeValue("UserID", info.Properties.UserID);
            properties.SetAttributeValue("IsPublicProject", info.Properties.IsPublicProject);
            properties.SetAttributeValue("PublicMessageAlreadyDisplayed", info.Properties.PublicMessageAlreadyDisplayed);
            properties.SetAttributeValue("CompilerMode", info.Properties.CompilerMode);
            properties.SetAttributeValue("ScanTime", info.Properties.ScanTime);

            var element = new XElement("ProjectInfo", properties, Serialize(info.SpecialParameters));
            element.SetAttributeValue("DriveModel", info.DriveModel);
            element.SetAttributeValue("SelectedPlatform", info.SelectedPlatform);
            element.SetAttributeValue("LastChangeTime", info.LastChangeTime);
            return element;
        }

        private static ProjectInfo ReadProjectInfo(XElement element)
        {
            var properties = element.Element("Properties");
            return new ProjectInfo
            {
                DriveModel = (string)element.Attribute("DriveModel"),
                SelectedPlatform = (string)element.Attribute("SelectedPlatform"),
                LastChangeTime = (DateTime)element.Attribute("LastChangeTime"),
                SpecialParameters = Deserialize<ProjectSpecialParameters>(element.Element(nameof(ProjectSpecialParameters))),
                Properties = new ProjectProperties
                {
                    SoftwareId = (int?)properties.Attribute("SoftwareId"),
                    UserID = (string)properties.Attribute("UserID"),
                    IsPublicProject = (bool?)properties.Attribute("IsPublicProject"),
                    PublicMessageAlreadyDisplayed = (bool)properties.Attribute("PublicMessageAlreadyDisplayed"),
                    CompilerMode = (int?)properties.Attribute("CompilerMode"),
                    ScanTime = (int)properties.Attribute("ScanTime")
                }
            };
        }

        /// <summary>
        /// The serialization info of the diagram's shapes that are blocks.
        /// </summary>
        private static IEnumerable<XElement> BlockInfos(XElement diagram)
        {
            return diagram.Elements("Shape").Select(s => s.Element("Info")).Where(i => i?.Attribute(BlocksGraphSource.BlockIdKey) != null);
        }

        private static XElement WritePage(PageBase page, string diagram)
        {
            var element = new XElement(page is SubroutinePage ? nameof(SubroutinePage) : nameof(Page),
                new XAttribute("ID", page.ID), new XAttribute("Number", page.Number), new XAttribute("Name", page.Name),
                string.IsNullOrEmpty(diagram) ? null : XElement.Parse(diagram));
            if (page is SubroutinePage subroutinePage)
            {
                element.SetAttributeValue("SubroutineId", subroutinePage.SubroutineId);
                element.SetAttributeValue("OutputType", subroutinePage.OutputType);
            }
            return element;
        }

        private static PageBase ReadPage(XElement element)
        {
            int number = (int)element.Attribute("Number"), id = (int)element.Attribute("ID");
            string name = (string)element.Attribute("Name");
            PageBase page;
            if (element.Name == nameof(SubroutinePage))
            {
                var subroutinePage = new SubroutinePage(null, number, id, name) { SubroutineId = (int)element.Attribute("SubroutineId") };
                var outputType = (string)element.Attribute("OutputType");
                if (outputType != null)
                {
                    subroutinePage.OutputType = Enum.Parse<PortType>(outputType);
                }
                page = subroutinePage;
            }
            else
            {
                page = new Page(null, number, id, name);
            }
            page.SerializedDiagram = element.Elements().FirstOrDefault()?.ToString(SaveOptions.DisableFormatting);
            return page;
        }

        /// <summary>
        /// The object as the element XmlSerializer writes; null for null.
        /// </summary>
        private static XElement Serialize<T>(T value) where T : class
        {
            if (value == null)
            {
                return null;
            }
            var document = new XDocument();
            using (var writer = document.CreateWriter())
            {
                new XmlSerializer(typeof(T)).Serialize(writer, value);
            }
            return document.Root;
        }

        private static T Deserialize<T>(XElement element) where T : class
        {
            return element == null ? null : (T)new XmlSerializer(typeof(T)).Deserialize(element.CreateReader());
        }
    }
}
