/*
 * Copies an athlete and its completed sessions into another organization, and for a move deletes
 * the originals once every copy succeeds. Perform validates the request, copies the athlete,
 * switches the current organization to the target and syncs, reloads the copy, then copies each
 * complete session, syncing every ten sessions and once at the end. Any failure or cancellation
 * leaves the result false, skips deletion and records an error title and detail that the caller
 * reads through ErrorTitle and ErrorDetail. Whatever the outcome, the current session and athlete
 * are cleared and the target organization is left current.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Data;
using CYMENIA.Data.Model;
using CYMENIA.Threading;
using CYMENIA.UI.Controls;
using CYMENIA.UI.ViewModels;
using CYMENIA.Util;

namespace CYMENIA.UI.Pages.MoveAthletePage
{

    public class MoveAthleteUseCase
    {
        private readonly Athlete _sourceAthlete;
        private readonly Organization _targetOrganization;
        private readonly bool _moveOperation;

        /// <summary>
        /// Set only by onError, so both stay null after a fully successful run.
        /// </summary>
        private string _errorTitle;
        private string _errorDetails;

        public MoveAthleteUseCase(Athlete source, Organization targetOrganization, bool moveOperation)
        {
            _sourceAthlete = source;
            _targetOrganization = targetOrganization;
            _moveOperation = moveOperation;
        }

        public string ErrorTitle
        {
            get { return _errorTitle; }
        }

        public string ErrorDetail
        {
            get { return _errorDetails; }
        }

        public async Task<bool> Perform(IProgressCallback progressCallback = null, CancellationToken? cancelToken = null)
        {
            SessionManager sessionManager = DefaultServiceLocator.Get<SessionManager>();
            AthleteProfileManager athleteManager = DefaultServiceLocator.Get<AthleteProfileManager>();
            OrganizationManager organizationManager = DefaultServiceLocator.Get<OrganizationManager>();

            bool success = false;
            // Past-tense verb used in the partial-failure warning.
            string operationName = _moveOperation ? "Moved" : "Copied";

            try
            {
                // Refuses to work while a session is in progress.
                if (sessionManager.HasCurrentSession)
                {
                    this.onError("Active Session", "Cannot complete operation while there is an active session");
                    return false;
                }

                if (_targetOrganization == null)
                {
                    this.onError("No Organization", "Select Organization as the target for the athlete");
                    return false;
                }

                // A copy into the athlete's own organization is allowed, since the copy gets a new
                // name; a move there is rejected.
                if (_moveOperation && this._targetOrganization.Identification == _sourceAthlete.OrganizationIdentifier)
                {
                    this.onError("Same Organization", "Select a Different Organization as the target to complete a move operation.");
                    return false;
                }

                onProgress(progressCallback, $"Processing Athlete {_sourceAthlete.Name}", 0);
                // The new athlete is named by CreateTargetName; a null result is treated as
                // failure.
                Athlete targetAthlete = await athleteManager.CopyAsync(_sourceAthlete, _targetOrganization, CreateTargetName(_sourceAthlete.Name));
                if (targetAthlete == null)
                {
                    this.onError("Failed to create athlete", "");
                    return false;
                }

                await Task.Delay(100);

                var sessionsToDelete = new System.Collections.Generic.List<SessionModel>();
                // The source session list is read before the current organization changes to the
                // target.
                var sourceSessions = await sessionManager.LoadAllMetaAsync(_sourceAthlete);

                // Switching and syncing first lets the new athlete be reloaded from the target
                // organization below.
                await organizationManager.UpdateCurrent(_targetOrganization);
                await this.PerformDataSyncAsync(progressCallback, cancelToken);

                targetAthlete = await athleteManager.LoadAsync(_targetOrganization, targetAthlete.Identification);
                if(targetAthlete == null)
                {
                    this.onError("Failed to create athlete", "");
                    return false;
                }    

                await athleteManager.UpdateCurrent(targetAthlete);

                // Starts true and is cleared by any session failure or cancellation, so a single
                // failure prevents all deletion.
                success = true;

                int total = sourceSessions.Count();
                int count = 0;
                int failedCount = 0;
                foreach (SessionRecord meta in sourceSessions)
                {

                    // count is incremented before use, so with 10 sessions the third reports "3 of
                    // 10" at 0.3; with no sessions the loop never runs and there is no division by
                    // zero.
                    onProgress(progressCallback, $"Processing Session {++count} of {total}", (float)count / total);

                    // Checked before each session; breaking out leaves already copied sessions in
                    // place and skips deletion.
                    if (ThreadHelper.IsCancelled(cancelToken))
                    {
                        success = false;
                        break;
                    }

                    // Sessions not in the Complete state are neither copied nor queued for
                    // deletion.
                    if (meta.State == SessionState.Complete)
                    {
                        Session sourceSession = await sessionManager.LoadAsync(_sourceAthlete, meta);
                        // A session that cannot be loaded counts as a failure, but the loop
                        // continues with the rest.
                        if (sourceSession == null)
                        {
                            success = false;
                            ++failedCount;
                            continue;
                        }

                        Session targetSession = await sessionManager.CopyAsync(sourceSession.Model, targetAthlete, sourceSession.Name);
                        if (targetSession == null)
                        {
                            ++failedCount;
                            success = false;
                        }
                        else
                        {
                            if (this._moveOperation)
                            {
                                // Only sessions copied successfully are queued for deletion.
                                sessionsToDelete.Add(sourceSession.Model);
                            }
                        }

                        await Task.Delay(50);

                        // count includes skipped sessions, so a sync happens when the tenth,
                        // twentieth and so on session is a complete one.
                        if (count % 10 == 0)
                        {
                            await this.PerformDataSyncAsync(progressCallback, cancelToken);
                        }
                    }
                }

                await this.PerformDataSyncAsync(progressCallback, cancelToken);

                // Deletion happens only when every session was copied and nothing was cancelled.
                if (success)
                {
                    if (this._moveOperation)
                    {
                        foreach (SessionModel model in sessionsToDelete)
                        {
                            await sessionManager.DeleteAsync(model);
                        }

                        // The source athlete is deleted after its sessions.
                        await athleteManager.DeleteAsync(_sourceAthlete);
                    }
                }
                else
                {
                    // Reports cancellation separately from copy failures.
                    if (ThreadHelper.IsCancelled(cancelToken))
                    {
                        this.onError("Cancelled", "The operation did not complete.");
                    }
                    else
                    {
                        // For example, two failed copies give "2 or more sessions could not be
                        // Copied".
                        this.onError("Warning", $"{failedCount} or more sessions could not be {operationName}. Please review the sessions created in the new athlete.");
                    }
                }
             
            }
            catch (System.Threading.Tasks.TaskCanceledException)
            {
                success = false;
                this.onError("Cancelled", "The operation did not complete.");
            }
            catch (Exception e)
            {
                success = false;
                Log.Error("Error during move athlete.", e);
                this.onError("Warning", "Unexpected error occured. Please try again. " + e.Message + ".");
            }
            finally
            {
                // Runs on every exit, including the early validation returns, so those also clear
                // the current session and athlete and set the target organization as current.
                await sessionManager.UpdateCurrent(null);
                await athleteManager.UpdateCurrent(null);
                await organizationManager.UpdateCurrent(_targetOrganization);
            }
            
            return success;
        }

        private string CreateTargetName(string name)
        {
            string resultString = name;

            // A copy gets a suffix, so "Ann" becomes "Ann (copy)", and a null name becomes "
            // (copy)"; a move keeps the name unchanged.
            if (!this._moveOperation)
            {
                resultString = resultString + " (copy)";
            }


            return resultString;
        }

        private async Task<bool> PerformDataSyncAsync(IProgressCallback callback, CancellationToken? token)
        {
           
            // Each sync resets the reported progress to 0 while it runs.
            onProgress(callback, $"Syncing data, please wait...", 0);
            // Passes the cancellation token through; Perform ignores the returned result.
            return await DefaultServiceLocator.Get<SessionManager>().PerformSyncAsync(token, true, true);
        }

        private void onProgress(IProgressCallback callback, string message, float percentage)
        {
            // The callback is optional, so progress is dropped when none is given.
            if (callback != null)
            {
                callback.OnUpdateProgress(message, percentage);
            }
        }

        private void onError(string title, string detail)
        {
            _errorTitle = title;
            _errorDetails = detail;
        }
    }
}
