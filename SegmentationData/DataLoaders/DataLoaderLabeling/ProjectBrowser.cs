/*
 * Opens, creates and synchronizes IOLWrapper projects stored under a directory path, turning
 * IOLException into ProjectInitException or user notifications. Progress of creation and
 * synchronization is reported through a ManagedProjectSynchronizationHandler built around the
 * caller's IProgressSynchronization. SynchronizeProject first copies the project database iol.db
 * into the application's user data folder, copies it back if synchronization fails, and then
 * deletes the copy. File errors of the listed types in these steps are sent through Messenger
 * instead of being thrown.
 */
using GalaSoft.MvvmLight.Messaging;
using IOLWrapper;
using SegmentationData.Events;
using SegmentationData.Exceptions;
using SegmentationData.Interfaces;
using System;
using System.IO;
using System.Windows.Forms;

namespace SegmentationData.DataLoaders.DataLoaderLabeling
{
    public class ProjectBrowser : IProjectBrowser
    {
        public IProject CreateProject(string path, IProgressSynchronization progressSynchronization)
        {
            ManagedProjectSynchronizationHandler handler = new ManagedProjectSynchronizationHandler(progressSynchronization);
            try
            {
                ManagedProject managedProject = ManagedProjectBrowser.createProject(path, handler);
                // A canceled creation returns null instead of a Project, so callers must handle a
                // null result.
                if (progressSynchronization.IsSynchronizationCanceled)
                {
                    return null;
                }
                else
                {
                    return new Project(managedProject);
                }
            }
            catch (IOLException)
            {
                // The exception is created without a project because none could be opened.
                throw new ProjectInitException("Unable to open the data collection " + Path.GetFileName(path), null);
            }
        }

        public IProject OpenProject(string path)
        {
            try
            {
                return new Project(ManagedProjectBrowser.openProject(path));
            }
            catch (IOLException)
            {
                throw new ProjectInitException("Unable to open the data collection " + Path.GetFileName(path), null);
            }
        }

        public void SynchronizeProject(string path, IProgressSynchronization progressSynchronization)
        {
            ManagedProjectSynchronizationHandler handler = new ManagedProjectSynchronizationHandler(progressSynchronization);

            string databaseFile = Path.Combine(path, "iol.db");
            // Application here is the Windows Forms class, so the copy lives in this application's
            // per-user data folder and is overwritten on every call.
            string databaseCopyFile = Path.Combine(Application.UserAppDataPath,  "iol.db");
            /* Make a copy of the database so that:
            * - in case of a crash the data can be recovered by the program
            * - Changes made by the user during the session are not saved in
            * *     the database if he chooses to synchronize and exit (bad)
            */

            try
            {
                // If the copy fails with one of the handled exceptions, only a warning is sent and
                // synchronization still runs below.
                File.Copy(databaseFile, databaseCopyFile, true);
            }
            catch (Exception ex)
            {
                // The exceptions are handled in the same way as in Project.Save()
                if (ex is UnauthorizedAccessException)
                {
                    // The specific types are tested before IOException because
                    // PathTooLongException, DirectoryNotFoundException and FileNotFoundException
                    // all derive from it.
                    Messenger.Default.Send(new NotificationEvent(AlertLevel.Warning, "Error saving the data collection, permission denied"));
                }
                else if (ex is PathTooLongException)
                {
                    Messenger.Default.Send(new NotificationEvent(AlertLevel.Warning, "Error saving the data collection, the path is too long"));
                }
                else if (ex is DirectoryNotFoundException || ex is FileNotFoundException)
                {
                    Messenger.Default.Send(new NotificationEvent(AlertLevel.Warning, "Error saving the data collection, the directory of file " + databaseFile + " cannot be found"));
                }
                else if (ex is IOException || ex is ArgumentException || ex is ArgumentNullException || ex is NotSupportedException)
                {
                    Messenger.Default.Send(new NotificationEvent(AlertLevel.Warning, "Error saving the data collection"));
                }
                else
                {
                    // Exception types not listed propagate with their original stack trace, and
                    // synchronization does not run.
                    throw;
                }
            }

            try
            {
                // Only IOLException triggers the restore; any other exception from synchronization
                // propagates and skips the deletion of the copy below.
                ManagedProjectBrowser.synchronizeProject(path, handler);
            }
            catch (IOLException)
            {
                Messenger.Default.Send(new NotificationEvent(AlertLevel.Error, "An error occured during the data collection synchronization. Restoring the previous state of the collection."));

                // The exceptions are handled in the same way as above
                try
                {
                    // If the backup above failed, this copies whatever file is at
                    // databaseCopyFile, or fails with FileNotFoundException when there is none.
                    File.Copy(databaseCopyFile, databaseFile, true);
                }
                catch (Exception ex)
                {
                    if (ex is UnauthorizedAccessException)
                    {
                        // Restore failures are sent at Information level, unlike the Warning level
                        // used for backup failures.
                        Messenger.Default.Send(new NotificationEvent(AlertLevel.Information, "Error restoring the data collection, permission denied"));
                    }
                    else if (ex is PathTooLongException)
                    {
                        Messenger.Default.Send(new NotificationEvent(AlertLevel.Information, "Error restoring the data collection, the path is too long"));
                    }
                    else if (ex is DirectoryNotFoundException || ex is FileNotFoundException)
                    {
                        Messenger.Default.Send(new NotificationEvent(AlertLevel.Information, "Error restoring the data collection, the directory of file " + databaseFile + " cannot be found"));
                    }
                    else if (ex is IOException || ex is ArgumentException || ex is ArgumentNullException || ex is NotSupportedException)
                    {
                        Messenger.Default.Send(new NotificationEvent(AlertLevel.Information, "Error restoring the data collection"));
                    }
                    else throw;
                }
            }

            try
            {
                // File.Delete does not throw for a missing file, so this step is also quiet when
                // no copy was made; other failures are only written to the console.
                File.Delete(databaseCopyFile);
            }
            catch (Exception)
            {
                Console.WriteLine("Unable to delete the data collection file copy");
            }
            
        }

        public bool ProjectExists(string path)
        {
            return ManagedProjectBrowser.exists(path);
        }
    }
}
