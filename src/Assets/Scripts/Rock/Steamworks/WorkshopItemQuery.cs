/*
 * Fetches Steam Workshop details for a list of item ids in pages of 50, one request at a time.
 * Restart or the id constructor starts at page 0. Each completed page is passed to the result
 * callback with the index of its first item, and then the next page is sent, until every page is
 * done. The query handle stays open while the callback runs and is released when the next page is
 * set up or the object is disposed.
 */
using System;
using Steamworks;

public class WorkshopItemQuery : IDisposable
{
    public delegate void ResultDelegate(int firstItemIndex, SteamUGCQueryCompleted_t queryResult, bool ioFailure);

    public const int PageSize = 50;

    /// <summary>
    /// Starts empty, so an instance built without ids has zero pages and counts as completed.
    /// </summary>
    private PublishedFileId_t[] m_itemIds = EmptyArray<PublishedFileId_t>.Value;

    private UGCQueryHandle_t m_query = UGCQueryHandle_t.Invalid;

    private readonly Action<UGCQueryHandle_t> m_queryConfig;

    private readonly ResultDelegate m_resultCallback;

    private CallResult<SteamUGCQueryCompleted_t> m_queryResult;

    private int m_currentPage;

    public int PageCount
    {
        get
        {
            // Rounds up, e.g. 120 ids gives 3 pages of 50, 50 and 20.
            return MathUtil.DivByCeil(m_itemIds.Length, PageSize);
        }
    }

    public bool HasCompleted
    {
        get
        {
            return m_currentPage >= PageCount;
        }
    }

    public WorkshopItemQuery(Action<UGCQueryHandle_t> queryConfig, ResultDelegate resultCallback)
    {
        m_queryConfig = queryConfig;
        m_resultCallback = resultCallback;
        m_queryResult = new CallResult<SteamUGCQueryCompleted_t>(OnQueryCompleted);
    }

    public WorkshopItemQuery(PublishedFileId_t[] itemIds, Action<UGCQueryHandle_t> queryConfig, ResultDelegate resultCallback)
        : this(queryConfig, resultCallback)
    {
        // The first page request is sent immediately.
        Restart(itemIds);
    }

    public void Dispose()
    {
        ReleaseQuery();
        if (m_queryResult != null)
        {
            m_queryResult.Dispose();
            m_queryResult = null;
        }
    }

    public void Restart(PublishedFileId_t[] itemIds)
    {
        // Releases any open handle before the page counter is reset.
        ReleaseQuery();
        m_currentPage = 0;
        m_itemIds = itemIds;
        QueryPage();
    }

    private void ReleaseQuery()
    {
        if (m_query != UGCQueryHandle_t.Invalid)
        {
            SteamUGC.ReleaseQueryUGCRequest(m_query);
            m_query = UGCQueryHandle_t.Invalid;
        }
    }

    private void QueryPage()
    {
        // Releasing here, rather than in OnQueryCompleted, keeps the handle valid while the result
        // callback reads from it.
        ReleaseQuery();

        if (!HasCompleted)
        {
            int offset = PageSize * m_currentPage;
            int itemCount = Math.Min(PageSize, m_itemIds.Length - offset);
            m_query = SteamUtility.CreateQueryUGCDetailsRequest(m_itemIds, offset, itemCount);
            // Lets the caller add settings to the request before it is sent.
            m_queryConfig?.Invoke(m_query);
            m_queryResult.Set(SteamUGC.SendQueryUGCRequest(m_query));
        }
    }

    private void OnQueryCompleted(SteamUGCQueryCompleted_t param, bool bIOFailure)
    {
        // The first index is computed before the page counter moves on, e.g. the third page
        // reports 100.
        m_resultCallback(m_currentPage * PageSize, param, bIOFailure);
        m_currentPage++;
        QueryPage();
    }
}
