/*
 * Publishes a Steam Workshop item from a WorkshopItemUpload. With no item id, a new item is
 * created first; otherwise the item's details are queried and the update only goes ahead if the
 * current Steam user owns it. UpdateItem fills in an update handle, submits it and records the
 * handle in m_uploads so TryGetProgress can report upload progress until OnItemSubmitted removes
 * it. Every outcome reaches the caller's callback as a SubmitItemUpdateResult_t, including failed
 * creation, failed queries and ownership refusals.
 */
using System;
using System.Collections.Generic;
using Steamworks;

public static class WorkshopUpload
{
    private const uint APPID = 0u;

    public static DictionaryReader<PublishedFileId_t, UGCUpdateHandle_t> Uploads
    {
        get { return m_uploads; }
    }

    /// <summary>
    /// Maps each item id to its current update handle while the submit is in progress.
    /// </summary>
    private static Dictionary<PublishedFileId_t, UGCUpdateHandle_t> m_uploads = new Dictionary<PublishedFileId_t, UGCUpdateHandle_t>();

    public static void Upload(WorkshopItemUpload upload, Action<UGCUpdateHandle_t, PublishedFileId_t> updateAction, CallResult<SubmitItemUpdateResult_t>.APIDispatchDelegate callback)
    {
        // An id of zero means the item does not exist yet.
        if (upload.ItemId == 0)
        {
            SteamCallStore<CreateItemResult_t>.Queue(SteamUGC.CreateItem(new AppId_t(APPID), EWorkshopFileType.k_EWorkshopFileTypeCommunity),
            (CreateItemResult_t param, bool ioFail) => { OnItemCreated(upload, updateAction, callback, param, ioFail); });
        }
        else
        {
            // Asks for the existing item's details so that ownership can be checked before
            // anything is changed.
            var query = SteamUGC.CreateQueryUGCDetailsRequest(new PublishedFileId_t[] { new PublishedFileId_t(upload.ItemId) }, 1);
            SteamCallStore<SteamUGCQueryCompleted_t>.Queue(SteamUGC.SendQueryUGCRequest(query),
            (SteamUGCQueryCompleted_t param, bool ioFail) => { OnQueryCompleted(new PublishedFileId_t(upload.ItemId), param, ioFail, upload, updateAction, callback); });
        }
    }

    private static void UpdateItem(PublishedFileId_t id, WorkshopItemUpload upload, Action<UGCUpdateHandle_t, PublishedFileId_t> updateAction, CallResult<SubmitItemUpdateResult_t>.APIDispatchDelegate callback)
    {
        // Writes the Workshop id into the content folder first, so the id is part of the uploaded
        // content.
        WorkshopUtils.WriteInfoFile(upload.ContentPath, id.m_PublishedFileId);
        var updateHandle = SteamUGC.StartItemUpdate(new AppId_t(APPID), id);

        SteamUGC.SetItemContent(updateHandle, upload.ContentPath);
        // Null fields, and a negative Visibility, leave those settings unchanged on the item.
        if (upload.Title != null) SteamUGC.SetItemTitle(updateHandle, upload.Title);
        if (upload.Description != null) SteamUGC.SetItemDescription(updateHandle, upload.Description);
        if (upload.Metadata != null) SteamUGC.SetItemMetadata(updateHandle, upload.Metadata);
        if (upload.Tags != null) SteamUGC.SetItemTags(updateHandle, upload.Tags);
        if (upload.PreviewPath != null) SteamUGC.SetItemPreview(updateHandle, upload.PreviewPath);
        if (upload.Visibility >= 0) SteamUGC.SetItemVisibility(updateHandle, (ERemoteStoragePublishedFileVisibility)upload.Visibility);
        
        // Lets the caller add further settings to the handle before it is submitted.
        updateAction?.Invoke(updateHandle, id);

        var updateCall = SteamUGC.SubmitItemUpdate(updateHandle, upload.ChangeNote);
        // A later upload of the same id replaces this entry; OnItemSubmitted checks for that.
        m_uploads[id] = updateHandle;
        SteamCallStore<SubmitItemUpdateResult_t>.Queue(updateCall, (SubmitItemUpdateResult_t param, bool ioFail) => 
            { OnItemSubmitted(callback, param, ioFail, updateHandle); });
    }

    public static bool TryGetProgress(PublishedFileId_t id, out EItemUpdateStatus state, out ulong uploadedBytes, out ulong totalBytes)
    {
        if (m_uploads.TryGetValue(id, out var handle))
        {
            state = SteamUGC.GetItemUpdateProgress(handle, out uploadedBytes, out totalBytes);
            // A known id whose handle Steam reports as invalid also returns false.
            return state != EItemUpdateStatus.k_EItemUpdateStatusInvalid;
        }
        else
        {
            uploadedBytes = 0L;
            totalBytes = 0L;
            state = EItemUpdateStatus.k_EItemUpdateStatusInvalid;
            return false;
        }
    }

    private static void OnItemSubmitted(CallResult<SubmitItemUpdateResult_t>.APIDispatchDelegate callback, SubmitItemUpdateResult_t param, bool ioFail, UGCUpdateHandle_t updateHandle)
    {
        // Removes the entry only if it still holds this submit's handle, so a newer upload of the
        // same item keeps its progress entry.
        if (m_uploads.TryGetValue(param.m_nPublishedFileId, out var handle) && handle == updateHandle)
            m_uploads.Remove(param.m_nPublishedFileId);
        callback?.Invoke(param, ioFail);
    }

    private static void OnItemCreated(WorkshopItemUpload upload, Action<UGCUpdateHandle_t, PublishedFileId_t> updateAction,
        CallResult<SubmitItemUpdateResult_t>.APIDispatchDelegate callback, CreateItemResult_t param, bool bIOFailure)
    {
        // Continues only when the call succeeded and returned a nonzero id; otherwise Steam's
        // result is passed on as a submit result.
        if (!bIOFailure && param.m_eResult == EResult.k_EResultOK && param.m_nPublishedFileId.m_PublishedFileId > 0UL)
        {
            UpdateItem(param.m_nPublishedFileId, upload, updateAction, callback);
        }
        else callback(new SubmitItemUpdateResult_t() 
        { m_nPublishedFileId = param.m_nPublishedFileId, m_eResult = param.m_eResult }, bIOFailure);
    }

    private static void OnQueryCompleted(PublishedFileId_t id, SteamUGCQueryCompleted_t query, bool ioFail, WorkshopItemUpload upload, Action<UGCUpdateHandle_t, PublishedFileId_t> updateAction,
        CallResult<SubmitItemUpdateResult_t>.APIDispatchDelegate callback)
    {
        try
        {
            // IO failures and failed queries pass the query's result code on to the callback.
            if (ioFail || query.m_eResult != EResult.k_EResultOK)
            {
                callback(new SubmitItemUpdateResult_t() { m_nPublishedFileId = id, m_eResult = query.m_eResult }, ioFail);
            }
            else if (query.m_unNumResultsReturned == 0 || 
                !SteamUGC.GetQueryUGCResult(query.m_handle, 0, out var details) ||
                details.m_ulSteamIDOwner != SteamUser.GetSteamID().m_SteamID)
            {
                // No result, an unreadable result or another owner is reported as insufficient
                // privilege, and the update is not started.
                callback(new SubmitItemUpdateResult_t() { m_nPublishedFileId = id, m_eResult = EResult.k_EResultInsufficientPrivilege }, ioFail);
            }
            else UpdateItem(id, upload, updateAction, callback);
        }
        finally
        {
            // The query handle is released on every path, after the result has been read.
            SteamUGC.ReleaseQueryUGCRequest(query.m_handle);
        }
    }
}
