/*
 * Creates, opens, checks for and synchronizes projects by path; creating and synchronizing report
 * through a progress handler.
 */
using System;
using IOLWrapper;

namespace SegmentationData.Interfaces
{
    public interface IProjectBrowser
    {
        IProject CreateProject(String path, IProgressSynchronization handler);
        IProject OpenProject(String path);
        bool ProjectExists(String path);
        void SynchronizeProject(string path, IProgressSynchronization progressSynchronization);
    }
}
