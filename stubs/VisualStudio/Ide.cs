// Ide.cs
//
// Part of the stand-in for Visual Studio 2008 (see Program.cs): the IDE's DTE, its
// solution, and the VC++ projects in it. A project is its .vcproj XML document: a property
// read comes from its element's attribute, a property set writes it, and files and filters
// are elements. Save writes every open project back to its file.
//

using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using EnvDTE;
using Microsoft.VisualStudio.VCProjectEngine;

namespace VisualStudio
{
    /// <summary>
    /// Links the DTE, solution, projects and build events as Automation objects. Open turns a
    /// .vcproj into a project with its configurations, tools and files, whose property reads and
    /// writes go straight to the XML attributes that Save writes back. Build and Clean only call
    /// the handlers gathered in _onBuildBegin.
    /// </summary>
    public class Ide
    {
        private readonly Automation _dte = new Automation(typeof(DTE));
        private readonly Automation _solution = new Automation(typeof(Solution));
        private readonly Automation _projects = new Automation(typeof(Projects));
        private readonly Automation _solutionConfigurations = new Automation(typeof(SolutionConfigurations));
        private readonly List<XmlDocument> _documents = new List<XmlDocument>();
        private Delegate _onBuildBegin;

        public Ide()
        {
            Automation solutionBuild = new Automation(typeof(SolutionBuild));
            Automation mainWindow = new Automation(typeof(Window));
            Automation events = new Automation(typeof(Events));
            Automation buildEvents = new Automation(typeof(BuildEvents));
            // The help service of the IDE, asked for through IServiceProvider.QueryService.
            Automation help = new Automation(typeof(Window));

            _dte.Properties["Solution"] = _solution.Proxy;
            _dte.Properties["SuppressUI"] = false;
            _dte.Properties["MainWindow"] = mainWindow.Proxy;
            _dte.Properties["Events"] = events.Proxy;
            // Gives the last opened project, not the projects selected in Solution Explorer as
            // Visual Studio does.
            _dte.Methods["get_ActiveSolutionProjects"] = a => _projects.Items.Count == 0 ? new object[0] : new object[] { _projects.Items[_projects.Items.Count - 1] };
            // Hands back the help object for any service asked for, whereas Visual Studio returns
            // the service that matches the requested GUIDs.
            _dte.Methods["QueryService"] = a => { a[2] = help.Proxy; return null; };
            // Fixed at zero here; in Visual Studio this is the handle of the IDE's main window.
            mainWindow.Properties["HWnd"] = IntPtr.Zero;
            events.Properties["BuildEvents"] = buildEvents.Proxy;
            buildEvents.Methods["add_OnBuildBegin"] = a => { _onBuildBegin = Delegate.Combine(_onBuildBegin, (Delegate)a[0]); return null; };
            buildEvents.Methods["remove_OnBuildBegin"] = a => { _onBuildBegin = Delegate.Remove(_onBuildBegin, (Delegate)a[0]); return null; };
            // Prints the keyword to the console instead of opening a help topic as Visual Studio
            // does.
            help.Methods["DisplayTopicFromF1Keyword"] = a => { Console.WriteLine("Help topic: " + a[0]); return null; };

            _solution.Properties["IsOpen"] = false;
            _solution.Properties["Projects"] = _projects.Proxy;
            _solution.Properties["SolutionBuild"] = solutionBuild.Proxy;
            // The destination and name arguments are ignored and no solution file is written,
            // unlike Visual Studio.
            _solution.Methods["Create"] = a => { Close(); _solution.Properties["IsOpen"] = true; return null; };
            // The save-first argument is ignored, so nothing is saved, whereas Visual Studio saves
            // the solution when it is true.
            _solution.Methods["Close"] = a => { Close(); return null; };
            _solution.Methods["AddFromTemplate"] = a =>
            {
                string path = Native(Path.Combine((string)a[1], (string)a[2]));
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.Copy(Native((string)a[0]), path, !(bool)a[3]);
                return Open(path);
            };
            solutionBuild.Properties["SolutionConfigurations"] = _solutionConfigurations.Proxy;
            // Only raises OnBuildBegin: nothing is compiled, the wait argument is ignored and no
            // OnBuildDone follows, unlike Visual Studio; Clean below does the same.
            solutionBuild.Methods["Build"] = a => RaiseBuildBegin(vsBuildAction.vsBuildActionBuild);
            solutionBuild.Methods["Clean"] = a => RaiseBuildBegin(vsBuildAction.vsBuildActionClean);
        }

        /// <summary>The DTE object that the IDE hands to wizards and add-ins.</summary>
        public object Dte
        {
            get { return _dte.Proxy; }
        }

        public Solution Solution
        {
            get { return (Solution)_solution.Proxy; }
        }

        /// <summary>The paths of the open projects.</summary>
        public List<string> ProjectFiles
        {
            get { return _documents.ConvertAll(document => new Uri(document.BaseURI).LocalPath); }
        }

        /// <summary>Opens a .vcproj in the solution and makes it the active project.</summary>
        public Project Open(string path)
        {
            XmlDocument document = new XmlDocument();
            document.Load(Native(path));
            string directory = Path.GetDirectoryName(Native(path));
            XmlElement files = (XmlElement)document.DocumentElement.SelectSingleNode("Files");
            document.DocumentElement.SetAttribute("Name", Path.GetFileNameWithoutExtension(path));

            Automation project = new Automation(typeof(Project));
            Automation projectItems = new Automation(typeof(ProjectItems));
            Automation vcProject = new Automation(typeof(VCProject), document.DocumentElement);
            Automation configurations = new Automation(typeof(IVCCollection));
            project.Properties["Object"] = vcProject.Proxy;
            project.Properties["ProjectItems"] = projectItems.Proxy;
            project.Properties["Name"] = document.DocumentElement.GetAttribute("Name");
            vcProject.Properties["ProjectDirectory"] = directory + "\\";
            vcProject.Properties["Configurations"] = configurations.Proxy;

            foreach (XmlElement element in document.DocumentElement.SelectNodes("Configurations/Configuration"))
            {
                string[] name = element.GetAttribute("Name").Split('|');
                Automation configuration = new Automation(typeof(VCConfiguration), element);
                Automation platform = new Automation(typeof(VCPlatform));
                Automation tools = new Automation(typeof(IVCCollection));
                configuration.Properties["ConfigurationName"] = name[0];
                configuration.Properties["Platform"] = platform.Proxy;
                configuration.Properties["Tools"] = tools.Proxy;
                platform.Properties["Name"] = name[1];
                foreach (XmlElement tool in element.SelectNodes("Tool"))
                {
                    Type toolType = typeof(VCProject).Assembly.GetType(typeof(VCProject).Namespace + "." + tool.GetAttribute("Name"));
                    tools.Items.Add(new Automation(toolType, tool).Proxy);
                }
                configurations.Items.Add(configuration.Proxy);
                AddSolutionContext(project, name);
            }

            Func<string, string> fullPath = file => Path.GetFullPath(Path.Combine(directory, Native(file)));
            Func<string, XmlElement> findFile = file =>
            {
                foreach (XmlElement element in files.GetElementsByTagName("File"))
                {
                    if (fullPath(element.GetAttribute("RelativePath")) == fullPath(file))
                        return element;
                }
                return null;
            };
            Func<string, XmlElement> findFilter = name => (XmlElement)files.SelectSingleNode("Filter[@Name='" + name + "']");
            Func<XmlElement, object> fileObject = element => FileObject(element, fullPath(element.GetAttribute("RelativePath")), configurations);
            Func<string, object> addFile = file =>
            {
                XmlElement element = findFile(file);
                if (element == null)
                {
                    string filePath = fullPath(file);
                    XmlElement parent = files;
                    foreach (XmlElement filter in files.SelectNodes("Filter"))
                    {
                        if (Array.Exists(filter.GetAttribute("Filter").Split(';'), extension => string.Compare("." + extension, Path.GetExtension(filePath), true) == 0))
                        {
                            parent = filter;
                            break;
                        }
                    }
                    element = document.CreateElement("File");
                    element.SetAttribute("RelativePath", filePath.StartsWith(directory + "/") ? ".\\" + filePath.Substring(directory.Length + 1).Replace('/', '\\') : filePath);
                    parent.AppendChild(element);
                }
                return fileObject(element);
            };

            projectItems.Methods["AddFromFile"] = a =>
            {
                Automation projectItem = new Automation(typeof(ProjectItem));
                projectItem.Properties["Object"] = addFile((string)a[0]);
                return projectItem.Proxy;
            };
            vcProject.Methods["get_Files"] = a =>
            {
                Automation collection = new Automation(typeof(IVCCollection));
                foreach (XmlElement element in files.GetElementsByTagName("File"))
                {
                    collection.Items.Add(fileObject(element));
                }
                return collection.Proxy;
            };
            vcProject.Methods["CanAddFile"] = a => findFile((string)a[0]) == null;
            vcProject.Methods["AddFile"] = a => addFile((string)a[0]);
            vcProject.Methods["CanAddFilter"] = a => findFilter((string)a[0]) == null;
            vcProject.Methods["AddFilter"] = a =>
            {
                XmlElement filter = document.CreateElement("Filter");
                filter.SetAttribute("Name", (string)a[0]);
                files.AppendChild(filter);
                return new Automation(typeof(VCFilter), filter).Proxy;
            };

            _documents.Add(document);
            _projects.Items.Add(project.Proxy);
            _solution.Properties["IsOpen"] = true;
            return (Project)project.Proxy;
        }

        /// <summary>Writes every open project to its file.</summary>
        public void Save()
        {
            foreach (XmlDocument document in _documents)
            {
                document.Save(new Uri(document.BaseURI).LocalPath);
            }
        }

        /// <summary>A path of the IDE's, with Windows separators, as a path of this machine.</summary>
        public static string Native(string path)
        {
            return path.Replace('\\', '/');
        }

        private static object FileObject(XmlElement element, string fullPath, Automation configurations)
        {
            Automation file = new Automation(typeof(VCFile), element);
            Automation fileConfigurations = new Automation(typeof(IVCCollection));
            file.Properties["FullPath"] = fullPath;
            file.Properties["ItemName"] = Path.GetFileName(fullPath);
            file.Properties["FileConfigurations"] = fileConfigurations.Proxy;
            foreach (object configuration in configurations.Items)
            {
                string name = Automation.Of(configuration).Element.GetAttribute("Name");
                XmlElement settings = (XmlElement)element.SelectSingleNode("FileConfiguration[@Name='" + name + "']");
                if (settings == null)
                {
                    settings = element.OwnerDocument.CreateElement("FileConfiguration");
                    settings.SetAttribute("Name", name);
                }
                Automation fileConfiguration = new Automation(typeof(VCFileConfiguration), settings);
                fileConfiguration.Properties["ProjectConfiguration"] = configuration;
                fileConfiguration.Methods["set_ExcludedFromBuild"] = a =>
                {
                    settings.SetAttribute("ExcludedFromBuild", ((bool)a[0]).ToString().ToLowerInvariant());
                    element.AppendChild(settings);
                    return null;
                };
                fileConfigurations.Items.Add(fileConfiguration.Proxy);
            }
            return file.Proxy;
        }

        /// <summary>
        /// Adds the project's context to the solution configuration of that name and platform,
        /// not yet marked to build.
        /// </summary>
        private void AddSolutionContext(Automation project, string[] name)
        {
            Automation solutionConfiguration = null;
            foreach (object item in _solutionConfigurations.Items)
            {
                Automation existing = Automation.Of(item);
                if (existing.Properties["Name"].Equals(name[0]) && existing.Properties["PlatformName"].Equals(name[1]))
                    solutionConfiguration = existing;
            }
            if (solutionConfiguration == null)
            {
                solutionConfiguration = new Automation(typeof(SolutionConfiguration));
                solutionConfiguration.Properties["Name"] = name[0];
                solutionConfiguration.Properties["PlatformName"] = name[1];
                solutionConfiguration.Properties["SolutionContexts"] = new Automation(typeof(SolutionContexts)).Proxy;
                // Activating a configuration changes nothing that the add-in reads.
                solutionConfiguration.Methods["Activate"] = a => null;
                _solutionConfigurations.Items.Add(solutionConfiguration.Proxy);
            }
            Automation context = new Automation(typeof(SolutionContext));
            context.Properties["ProjectName"] = project.Properties["Name"];
            context.Properties["ShouldBuild"] = false;
            Automation.Of(solutionConfiguration.Properties["SolutionContexts"]).Items.Add(context.Proxy);
        }

        private void Close()
        {
            _solution.Properties["IsOpen"] = false;
            _projects.Items.Clear();
            _documents.Clear();
            _solutionConfigurations.Items.Clear();
        }

        private object RaiseBuildBegin(vsBuildAction action)
        {
            if (_onBuildBegin != null)
            {
                _onBuildBegin.DynamicInvoke(vsBuildScope.vsBuildScopeSolution, action);
            }
            return null;
        }
    }
}
