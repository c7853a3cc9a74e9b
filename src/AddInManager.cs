using System;
using Extensibility;
using EnvDTE;
using EnvDTE80;
using Microsoft.Win32;
using NationalInstruments.Internal;

namespace NationalInstruments.Cvi.VS2008
{
    /// <summary>
    /// Handles the overall creation, registry and destruction of an initial CVI Add-In
    /// </summary>
    internal class AddInManager
    {
        private static AddIn _addInInstance;
        private static Events _dteEvents;
        private static BuildEvents _buildEvents;

        private AddInManager()
        {
            
        }

        public static AddIn AddInInstance
        {
            get 
            {
                return _addInInstance;
            }
        }

        /// <summary>
        /// Keeps the IDE and the add-in, and hooks OnBuildBegin to the IDE's build events.
        /// </summary>
        public static void Connect(_DTE application, AddIn addInInstance)
        {
            VsDTE.SetEnvironment(application);
            _addInInstance = addInInstance;
            _dteEvents = application.Events;
            _buildEvents = _dteEvents.BuildEvents;
            _buildEvents.OnBuildBegin += new _dispBuildEvents_OnBuildBeginEventHandler(OnBuildBegin);
        }

        /// <summary>
        /// Unhooks OnBuildBegin and lets go of the IDE's objects.
        /// </summary>
        public static void Disconnect()
        {
            _buildEvents.OnBuildBegin -= new _dispBuildEvents_OnBuildBeginEventHandler(OnBuildBegin);
            _buildEvents = null;
            _dteEvents = null;
            _addInInstance = null;
        }

        /// <summary>
        /// This is an event handler, and is called when a build is kicked off.
        /// It loops through all projects in the solution and checks to see if they are 
        /// a C project. If they are it invokes CviProjectUpdater to manage the build.
        /// </summary>
        /// <param name="scope"></param>
        /// <param name="action"></param>
        private static void OnBuildBegin(vsBuildScope scope, vsBuildAction action)
        {
            // Exceptions are reported here rather than propagated into the build event.
            try
            {
                // Only Build and RebuildAll refresh callback tables. Other actions such as Clean
                // do nothing.
                if ((action == vsBuildAction.vsBuildActionBuild) || (action == vsBuildAction.vsBuildActionRebuildAll))
                {
                    _Solution sol = VsDTE.Instance.Solution;
                    int cProj = sol.Projects.Count;

                    // DTE collections are indexed from 1, so the loop runs 1..Count inclusive.
                    for (int i = 1; i <= cProj; i++)
                    { // for each project
                        Project proj = sol.Projects.Item(i);
                        if (IsVc(proj))
                        { // see if it's a VC project
                            BuildUIRCallback(proj); // launch the UIR build callback
                        }
                    } // for each project
                }
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }
        private static void BuildUIRCallback(Project project)
        { 
            // IsVc has already confirmed the type, so this throw covers a project whose Object
            // changed or could not be read.
            Microsoft.VisualStudio.VCProjectEngine.VCProject vcProj = project.Object as Microsoft.VisualStudio.VCProjectEngine.VCProject;
            if (vcProj == null)
            {
                throw new CviException(Resources.AddIn_ProjectReferenceError);
            }
            VcProject vc = new VcProject(vcProj);
            if (vc.IsCvi)
            {
                CviProjectUpdater.HandleCallbackTable(project);
            }        
        }
        /// <summary>
        /// Returns false for null, when VCProjectEngine is not installed, or when reading
        /// Project.Object throws.
        /// </summary>
        private static bool IsVc(Project project)
        {
            if (project == null)
            {
                return false;
            }
            try
            {
                // Technique for determining if a project is a particular type is to attempt to get a Project.Object property 
                // and use it it as that type. VCProjectEngineInstalled means that the type checked in GetIsVC() exists.
                if (VsDTE.VCProjectEngineInstalled)
                {
                    return GetIsVC(project);
                }
            }
            catch
            {
                // undeclared COM exception means cast failed i.e. not the right type what we're telling caller. Fall through.
            }
            // If we get here it must not be the right type
            return false;
        }
        private static bool GetIsVC(Project project)
        {
            // returns true if casting to specified type, false otherwise.
            return (project != null ) && (project.Object is Microsoft.VisualStudio.VCProjectEngine.VCProject);
        }
    }
}
