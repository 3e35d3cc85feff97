/*
 * Contract for applying a software update to a given VersionItem, either blocking through Update
 * or through BeginUpdate, which takes an AsyncCallback and returns an IAsyncResult in the Begin
 * pattern. Progress is published through UpdateStatusChanged, and the delegates below each carry
 * whether the user started the update, alongside the version, progress, status or error details
 * they need.
 */
using System;
using System.Collections.Generic;
using CyleRia.Api.Requests;

namespace SharedDesktop.SoftwareUpdate
{
    public interface IUpdateHandler
    {
        event UpdateStatusHandler UpdateStatusChanged;
        event UpdateEventHandler UpdatedSuccessfullyManualReboot;

        IAsyncResult BeginUpdate(VersionItem newVersion, bool isUserInitiated, AsyncCallback callback);
        void Update(VersionItem newVersion, bool isUserInitiated);
    }

    public delegate void UpdateRequiredHandler(bool isUserAction, VersionItem newVersion);

    public delegate void UpdateEventHandler(bool isUserAction);

    public delegate void UpdateFailedHandler(bool isUserAction, string errorMessage);

    public delegate bool AllowUpdateEventHandler(bool isUserAction);

    public delegate void UpdateStatusHandler(bool isUserAction, double progress, UpdateProgressStatus status);

    /// <summary>
    /// Properties defaults to null, so callers may pass only a name and an exception.
    /// </summary>
    public delegate void UpdateFailureReport(string appCenterName, Exception ex, Dictionary<string, string> properties = null);

    public enum UpdateProgressStatus
    {
        ConnectingToServer,
        DownloadUpdatePackage,
        ExtractingUpdatePackage,
        DownloadSDKPackage,
        ExtractingSDKPackage,
        ReplacingAppFiles,
        ReplacingSdkFiles,
        RollingBack,
        UpdatingRegistry,
        CleaningUp,
        Restarting,
        InstallkFinished,
    }
}
