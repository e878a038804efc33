/*
 * Shows a season leaderboard as a scrolling NGUI grid that loads ranks from the server in pages
 * and recycles three slot pages. On enable it asks the server for the player's position, then
 * requests a first range of ranks; each "SeasonRanking" reply fills whichever page is void. As
 * slots scroll out of view, OnHidden drops the page at the far end and requests the next range in
 * the scroll direction, showing placeholder slots with negative rankings until the reply arrives.
 * The fields top, bottom and lastHidden track the loaded span and the scroll anchor, and an
 * optional overlay slot keeps the player's own row in view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using InGame.Utils;
using Lanes;
using ServiceMessages;
using UnityEngine;

public class TopRanking : MonoBehaviour
{
    public GameObject slotPrefab;
    public GameObject panelProfile;

    [System.NonSerialized]
    public RankEvolutionSettings rankEvolution = new RankEvolutionSettings();

    public bool      showSlotsLoadingOnEnable           = true;
    public PageInit defaultPageInit                   = PageInit.TopRanks;
    /// <summary>
    /// Half-width of the range requested around the player's rank: with 25, rank 100 requests
    /// 75..125. OnEnable also uses it to size the loading placeholders (25 * 2 + 1 = 51 slots).
    /// </summary>
    public int      newPageCenteredHalfSize           = 25;
    /// <summary>
    /// OnHidden fetches a new page once a hidden slot is within this many ranks of the loaded top
    /// or bottom.
    /// </summary>
    public int      nextPageThreshold                 = 15;
    public int      nextPageSize                      = 25;

    public bool      useOverlayPlayerProfile = true;
    public PlayerRankVariation playerRankVariation = PlayerRankVariation.GoToPlayerRanks;
    /// <summary>
    /// Added to every UIWidget and UIPanel depth in the overlay slot so it draws above the list's
    /// own slots.
    /// </summary>
    public int       overlayProfileAdjustDepth = 100;

    [Tooltip("Activated before entries are available")]
    public GameObject loading;
    [Tooltip("Activated when entries are available")]
    public GameObject loaded;
    [Tooltip("Activated when nobody is in the rank (for instance, right at the beginning of the season)")]
    public GameObject noEntries;
    [Tooltip("Activated when there are entries, but the player is not among them")]
    public GameObject notRanked;

    public UIScrollView   scroll;
    public GameObject    overlayedProfileParent;
    public UIGrid         grid;
    /// <summary>
    /// Players ranked at or below this value are not centered on; GoToPlayerRanks shows the top
    /// ranks instead, and a list shorter than this has scrolling disabled.
    /// </summary>
    public int            dontCenterFirstNRanks;
    private bool          centerOnPlayer;
    /// <summary>
    /// Range of the most recent "SeasonRanking" request; OnRankingPage compares the reply's last
    /// rank with requestedTo to detect the end of the ranking.
    /// </summary>
    private long          requestedFrom, requestedTo;
    /// <summary>
    /// Total number of ranks, known only once a reply ends short of the request or comes back
    /// empty; until then the bottom edge is treated as open.
    /// </summary>
    private long?         nRanks;
    /// <summary>
    /// Null when the server reports a position of zero or less, meaning the player is not ranked.
    /// </summary>
    private long?         playerRank;
    /// <summary>
    /// Overlay copy of the player's slot under overlayedProfileParent, positioned each frame by
    /// LateUpdate.
    /// </summary>
    private RankingSlot   fakePlayerRanking;
    /// <summary>
    /// The grid slot holding the player's entry in a loaded page; cleared by
    /// CheckRealPlayerRankingLife once that slot's ranking turns negative.
    /// </summary>
    private RankingSlot   realPlayerRanking;
    private bool          initFakePlayerProfile;
    /// <summary>
    /// First and last rank loaded across all pages, -1 when nothing is loaded; lastHidden is the
    /// most recent ranking passed to OnHidden, used to infer scroll direction and as the scroll
    /// anchor.
    /// </summary>
    private long          top = -1, bottom = -1, lastHidden = -1;
    private PageInit         currentPageInit;
    /// <summary>
    /// Three recycled pages: at most two hold loaded ranks while the void one is filled by the next
    /// request.
    /// </summary>
    private Page[]           pages            = new Page[3];
    /// <summary>
    /// True until the first reply arrives; meanwhile OnHidden ignores calls and LateUpdate hides
    /// the overlay slot.
    /// </summary>
    private bool             loadingFirstPage = true;

    /// <summary>
    /// World-space point that CenterOnChild aligns a slot with vertically.
    /// </summary>
    public Transform centerReference;

    /// <summary>
    /// A contiguous run of ranks from..to and the slots showing them; from or to at zero or below
    /// marks the page as void and free for reuse.
    /// </summary>
    private class Page
    {
        internal long                 from, to;
        internal List<RankingSlot> items;

        internal Page(long from, long to, List<RankingSlot> items) {
            this.from  = from;
            this.to    = to;
            this.items = items;
        }

        /// <summary>
        /// Marks the page void and hides its slots without destroying them, so the next Create can
        /// reuse them; the optional holder moves them out of the grid.
        /// </summary>
        internal void Drop(Transform unparentHolder = null) {
            from = -1;
            to   = -1;
            foreach (var item in items) {
                item.Clear();
                item.gameObject.SetActive(false);
                item.name = "(Dropped)";
                if (unparentHolder)
                    item.transform.parent = unparentHolder;
            }
        }

        /// <summary>
        /// Resizes the page to exactly to - from + 1 slots under parent, reusing existing slots
        /// first, destroying surplus ones and instantiating any shortfall. Each slot gets ranking
        /// -(rank) as a placeholder and stays inactive until filled. For example, 25 existing slots
        /// and the range 1..10 reuse 10 and destroy 15. The range 1..51 reuses 25 and adds 26. from
        /// and to are not stored here; the caller sets them when data arrives.
        /// </summary>
        internal void Create(TopRanking mainController, GameObject parent, GameObject slotPrefab, long from, long to)
        {
            int index;
            for (index = 0; index < items.Count && from + index <= to; index++)
            {
                var item = items[index];
                item.mainController  = mainController;
                item.Clear();
                item.ranking         = -(from + index);
                item.transform.parent   = parent.transform;
                item.transform.localScale = Vector3.one;
                item.name            = slotPrefab.name + "(Loading:" + item.ranking + ")";
                item.gameObject.SetActive(false);
            }
            // Index now equals the number of reused slots; anything past it is beyond the
            // requested range.
            for (int i = items.Count - 1; i >= index; i--)
            {
                UnityEngine.Object.Destroy(items[i].gameObject);
                items.RemoveAt(i);
            }
            // Continues from the first rank no reused slot covered.
            for (long i = from + index; i <= to; i++)
            {
                var item = NGUITools.AddMissingComponent<RankingSlot>(NGUITools.AddChild(parent, slotPrefab));
                item.transform.localScale = Vector3.one;
                item.mainController = mainController;
                item.ranking        = -i;
                items.Add(item);
                item.name           = slotPrefab.name + "(Loading-" + item.ranking + ")";
                item.gameObject.SetActive(false);
            }
        }

        public bool isVoid { get { return from <= 0 || to <= 0; } }

        /// <summary>
        /// Unlike Drop, destroys the slot objects and empties the list; used when the component is
        /// disabled.
        /// </summary>
        internal void Destroy()
        {
            from = -1;
            to   = -1;
            foreach (var item in items)
                if (item != null)
                    UnityEngine.Object.Destroy(item.gameObject);
            items.Clear();
        }
    }

    /// <summary>
    /// The first visible slot in page array order, or null when none is visible.
    /// </summary>
    private RankingSlot VisibleRankSlot { get { return pages.SelectMany(p => p.items.Where(i => i.Visible)).FirstOrDefault(); } }
    /// <summary>
    /// Negative rankings, such as lastHidden at -1, never match a page.
    /// </summary>
    private Page GetPage(long ranking) { return ranking < 0 ? null : pages.FirstOrDefault(p => p.from <= ranking && p.to >= ranking); }
    private Page VoidPage { get { return pages.Where(p => p.isVoid).FirstOrDefault(); } }
    /// <summary>
    /// The loaded pages with the smallest and largest start rank; both are null while every page is
    /// void.
    /// </summary>
    private Page TopPage { get { return pages.Where(p => !p.isVoid).FirstInOrder(p => p.from); } }
    private Page BottomPage { get { return pages.Where(p => !p.isVoid).LastInOrder(p => p.from); } }

    public void Awake()
    {
        // Removes any children already in the grid so only slots created by the pages are sorted
        // and positioned.
        grid.transform.DestroyChildren();
        if (centerReference == null)
            centerReference = transform;
    }

    /// <summary>
    /// Resets all paging state, then asks for the player's position; the first ranking request is
    /// sent only from OnPlayerRanking. Each page is pre-built with nextPageSize slots and dropped
    /// out of the grid. If enabled, the first void page then gets 2 * newPageCenteredHalfSize + 1
    /// placeholder slots as a loading display. The first reply reuses those slots because Create
    /// leaves that page void.
    /// </summary>
    public void OnEnable()
    {
        nRanks                 = null;
        fakePlayerRanking      = null;
        realPlayerRanking      = null;
        top = bottom = lastHidden = -1;
        centerOnPlayer         = false;
        requestedFrom          = requestedTo = 0;
        grid.sorting           = UIGrid.Sorting.Custom;
        grid.onCustomSort      = SortEntriesVoidDown;
        ClientSession.instance.Send("SeasonRankPosition", PlayerProfile.Instance.data.pub.id);
        ClientSession.instance.OnMessage += OnPlayerRanking;
        for (int index = 0; index < pages.Length; index++)
        {
            var page = pages[index] = new Page(-1, -1, new List<RankingSlot>());
            page.Create(this, grid.gameObject, slotPrefab, 1, nextPageSize);
            page.Drop(transform);
        }
        if (showSlotsLoadingOnEnable)
            VoidPage.Create(this, grid.gameObject, slotPrefab, 1, newPageCenteredHalfSize * 2 + 1);
        grid.Reposition();
        scroll.SetDragAmount(0, 0, true);
        if (loading)    loading   .SetActive(true);
        if (noEntries)  noEntries .SetActive(false);
        if (notRanked)  notRanked .SetActive(false);
        scroll.enabled         = false;
    }

    public void OnDisable()
    {
        ClientSession.instance.OnMessage -= OnPlayerRanking;
        ClientSession.instance.OnMessage -= OnRankingPage;
        top = bottom = lastHidden = -1;
        centerOnPlayer         = false;
        foreach (var page in pages)
            page.Destroy();
        if (fakePlayerRanking)
            Destroy(fakePlayerRanking.gameObject);
        grid.transform.DestroyChildren();
    }

    /// <summary>
    /// Sort for scrolling upward: placeholder slots (negative ranking) come before loaded ones, and
    /// both groups are in ascending rank. For example -30 sorts before -31, so rank 30's
    /// placeholder sits above rank 31's.
    /// </summary>
    private int SortEntriesVoidUp(Transform a, Transform b)
    {
        var ar = a.GetComponent<RankingSlot>().ranking;
        var br = b.GetComponent<RankingSlot>().ranking;
        return ar >= 0 ? (br >= 0 ? ar.CompareTo(br) : +1)
                       : (br >= 0 ? -1 : br.CompareTo(ar));
    }

    /// <summary>
    /// Mirror of SortEntriesVoidUp: loaded slots first in ascending rank, then placeholders in
    /// ascending absolute rank below them.
    /// </summary>
    private int SortEntriesVoidDown(Transform a, Transform b)
    {
        var ar = a.GetComponent<RankingSlot>().ranking;
        var br = b.GetComponent<RankingSlot>().ranking;
        return ar >= 0 ? (br >= 0 ? ar.CompareTo(br) : -1)
                       : (br >= 0 ? +1 : br.CompareTo(ar));
    }

    private void OnPlayerRanking(Message m)
    {
        if (m.Type == "SeasonRankPosition")
        {
            // Unsubscribes after the first matching message, so a later position reply is not
            // handled.
            ClientSession.instance.OnMessage -= OnPlayerRanking;
            playerRank = (long)m.GetLong(0);
            if (playerRank.Value <= 0) playerRank = null;
            SetNewPageRequest(defaultPageInit);
            // The overlay slot is built only after the first page arrives and only for a ranked
            // player.
            initFakePlayerProfile = playerRank.HasValue && useOverlayPlayerProfile;
        }
    }

    /// <summary>
    /// Centers on the cached rank 1 slot if the grid already holds it; otherwise clears the list
    /// and requests the first page again.
    /// </summary>
    public void GoToTopRanks()
    {
        var firstInOrderCachedIndex = grid.transform.FindChildN(t => t.GetComponent<RankingSlot>().ranking == 1);
        if (firstInOrderCachedIndex >= 0)
        {
            CenterOnChild(firstInOrderCachedIndex);
        }
        else
        {
            WipeRanking();
            SetNewPageRequest(PageInit.TopRanks);
        }
    }

    /// <summary>
    /// Falls back to the top ranks when the player is unranked or within dontCenterFirstNRanks (for
    /// example rank 7 with a limit of 10). If the player's slot is known and still in the grid it
    /// is centered without a request; otherwise the list is cleared and a range around the player
    /// is requested.
    /// </summary>
    public void GoToPlayerRanks()
    {
        if (!playerRank.HasValue || playerRank.Value <= dontCenterFirstNRanks)
        {
            GoToTopRanks();
        }
        else if (realPlayerRanking)
        {
            var firstInOrderCachedIndex = grid.transform.FindChildN(t => t.GetComponent<RankingSlot>().ranking == playerRank.Value);
            if (firstInOrderCachedIndex >= 0)
            {
                CenterOnChild(firstInOrderCachedIndex);
            }
            else
            {
                WipeRanking();
                SetNewPageRequest(PageInit.PlayerRanks);
            }
        }
        else
        {
            WipeRanking();
            SetNewPageRequest(PageInit.PlayerRanks);
        }
    }

    /// <summary>
    /// Drops every page while keeping its slots in the grid, then returns the view to its loading
    /// state. loadingFirstPage set to true stops OnHidden from paging and hides the overlay until
    /// the next reply.
    /// </summary>
    private void WipeRanking()
    {
        top = bottom = -1;
        foreach (var page in pages)
        {
            page.Drop();
            CheckRealPlayerRankingLife();
        }
        {
            bool animateSmoothly = grid.animateSmoothly;
            grid.animateSmoothly = false;
            // Repositions instantly so the dropped slots' layout does not animate.
            grid.Reposition();
            grid.animateSmoothly = animateSmoothly;
            if (loading)      loading   .SetActive(true);
            if (noEntries)    noEntries .SetActive(false);
            if (notRanked)    notRanked .SetActive(false);
            scroll.enabled           = false;
            lastHidden               = -1;
            loadingFirstPage         = true;
        }
    }

    /// <summary>
    /// Forgets the player's slot once its ranking is negative, as placeholder slots' are, so the
    /// overlay is not pinned to a slot showing another rank.
    /// </summary>
    private void CheckRealPlayerRankingLife()
    {
        if (realPlayerRanking && realPlayerRanking.ranking < 0)
            realPlayerRanking = null;
    }

    /// <summary>
    /// Computes the first range to show, sends the request and waits for OnRankingPage.
    /// </summary>
    private void SetNewPageRequest(PageInit pageInit)
    {
        currentPageInit = pageInit;
        switch (pageInit)
        {
            case PageInit.PlayerRanks:
            {
                if (playerRank.HasValue)
                {
                    // With half size 25, rank 10 gives -15..35, which the next branch turns into
                    // 1..35. Rank 3 gives 1..max(25, 28) = 1..28, so a short range near the top
                    // still fills a page.
                    requestedFrom = playerRank.Value - newPageCenteredHalfSize;
                    requestedTo   = playerRank.Value + newPageCenteredHalfSize;
                    if (requestedFrom <= 0)
                    {
                        requestedFrom = 1;
                        requestedTo = Math.Max((long)nextPageSize, requestedTo);
                    }
                    centerOnPlayer = true;
                                  }
                else
                {
                    // Without a player rank the TopRanks branch sends the request, so this call
                    // returns instead of sending a second one.
                    SetNewPageRequest(PageInit.TopRanks);
                    return;
                }
                break;
            }
            case PageInit.TopRanks:
            default:
            {
                requestedFrom = 1;
                requestedTo   = nextPageSize;
                break;
            }
        }
        ClientSession.instance.Send("SeasonRanking", requestedFrom, requestedTo);
        // Removing before adding keeps a single subscription when a request is already pending.
        ClientSession.instance.OnMessage -= OnRankingPage;
        ClientSession.instance.OnMessage += OnRankingPage;
    }

    /// <summary>
    /// Fills the void page with one reply, updates the known span and total, applies the initial
    /// scroll for the current PageInit, and builds the overlay slot on the first reply for a ranked
    /// player. The handler unsubscribes itself, so only one reply is handled per request.
    /// </summary>
    private void OnRankingPage(Message m)
    {
        if (m.Type != "SeasonRanking")
            return;
        if (loading) loading.SetActive(false);
        if (loaded ) loaded .SetActive(true);
        loadingFirstPage = false;
        scroll.enabled          = true;
        ClientSession.instance.OnMessage -= OnRankingPage;
        var rankingList = new RankingList();
        rankingList.ParseFromMessage(m);
        var playerId = PlayerProfile.Instance == null || PlayerProfile.Instance.data == null || PlayerProfile.Instance.data.pub == null ? null : PlayerProfile.Instance.data.pub.id;
        var page = VoidPage;
        if (page == null) return;
        // An empty reply with nothing loaded yet means an empty ranking. Otherwise, when top is
        // not 1, the current bottom is taken as the total rank count.
        if (rankingList.entries.Count == 0)
        {
            page.Drop();
            CheckRealPlayerRankingLife();
            if      (top == -1 && bottom == -1 && noEntries)             { noEntries.SetActive(true); }
            else if (top != 1)
            {
                nRanks = bottom;
                if (nRanks < this.dontCenterFirstNRanks)
                    scroll.enabled = false;
            }
        }
        else
        {
            if   (noEntries)  noEntries .SetActive(false);
            // The notRanked object is shown whenever there are entries but the player has no rank.
            if   (notRanked)  notRanked .SetActive(!playerRank.HasValue);
            long fromMessage = rankingList.entries.First().ranking;
            long toMessage   = rankingList.entries.Last().ranking;
            // A reply that stops before the requested end marks the end of the ranking. For
            // example, requesting 1..25 and receiving 1..18 sets nRanks to 18.
            if (toMessage < requestedTo)
            {
                nRanks = toMessage;
                if (nRanks < this.dontCenterFirstNRanks)
                    scroll.enabled = false;
            }
            page.from   = fromMessage;
            page.to     = toMessage;
            // Widens the loaded span; -1 means no earlier page, so the reply's bounds are taken as
            // they are.
            if (fromMessage < top     || top    == -1) top    = fromMessage;
            if (toMessage   > bottom  || bottom == -1) bottom = toMessage;
            var count = rankingList.entries.Count;
            // Creates one slot per rank from fromMessage to toMessage, and the loop fills them by
            // entry index.
            page.Create(this, grid.gameObject, slotPrefab, fromMessage, toMessage);
            int?         cachedPlayerIndex = null;
            for (int i = 0; i < count; i++)
            {
                var entry    = rankingList.entries[i];
                var isPlayer = playerId != null && entry.pub.id == playerId;
                var item     = page.items[i];
                if (isPlayer)
                {
                    cachedPlayerIndex  = i;
                    realPlayerRanking  = item;
                    // The reply's ranking replaces the position from the earlier
                    // SeasonRankPosition reply.
                    playerRank         = entry.ranking;
                }
                                item.gameObject.SetActive(true);
                item.InitWithProfile(entry, isPlayer);
                item.name          = slotPrefab.name + entry.ranking;
                item.transform.localScale = Vector3.one;
                               }
            // Keeps the slot under lastHidden in place while the new slots are laid out.
            RepositionGrid();
            switch (currentPageInit)
            {
                case PageInit.None:         { } break;
                // The initial scroll is applied once, then PageInit.None leaves later pages at the
                // user's scroll position: the top for TopRanks, the middle for PlayerRanks.
                case PageInit.TopRanks:     { currentPageInit = PageInit.None; scroll.SetDragAmount(0f, 0f, true); } break;
                case PageInit.PlayerRanks:  { currentPageInit = PageInit.None; scroll.SetDragAmount(.5f, .5f, true); } break;
            }
            if (centerOnPlayer && cachedPlayerIndex.HasValue)
            {
                                centerOnPlayer = false;
                // CenterOnChild takes a grid child index, hence the sibling index rather than the
                // page index.
                CenterOnChild(page.items[cachedPlayerIndex.Value].transform.GetSiblingIndex());
            }
            if (initFakePlayerProfile && playerRank.HasValue)
            {
                                initFakePlayerProfile = false;
                if (fakePlayerRanking)
                    Destroy(fakePlayerRanking.gameObject);
                fakePlayerRanking = NGUITools.AddMissingComponent<RankingSlot>(NGUITools.AddChild(overlayedProfileParent, slotPrefab));
                fakePlayerRanking.mainController = this;
                switch (playerRankVariation)
                {
                    case PlayerRankVariation.DisableButton:
                    {
                        // Removing the colliders keeps the overlay from receiving clicks.
                        foreach (var col in fakePlayerRanking.transform.GetComponentsInChildren<Collider>()) // Avoid button
                            Destroy(col);
                    }
                    break;
                    case PlayerRankVariation.GoToPlayerRanks:
                    {
                        // Do nothing
                    }
                    break;
                }
                fakePlayerRanking.gameObject.name = "Overlayed Player Slot";
                foreach (var widget in fakePlayerRanking.GetComponentsInChildren<UIWidget>(true))
                    widget.depth += overlayProfileAdjustDepth;
                foreach (var panel in fakePlayerRanking.GetComponentsInChildren<UIPanel>(true))
                    panel.depth += overlayProfileAdjustDepth;
                RepositionFakePlayerRanking();
                RankingEntry myEntry = new RankingEntry();
                myEntry.ranking = (long)playerRank;
                // The overlay is filled from the local profile rather than a reply entry, so it
                // shows even when the player's rank is not in a loaded page.
                myEntry.last_season_ranking = PlayerProfile.Instance.data.last_season_rank;
                myEntry.pub = PlayerProfile.Instance.data.pub;
                fakePlayerRanking.InitWithProfile(myEntry, true);
                fakePlayerRanking.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Keeps the overlay slot tracking the list every frame after layout and scrolling, and hides
    /// it while the first page is loading.
    /// </summary>
    private void LateUpdate()
    {
        if (fakePlayerRanking != null)
        {
            if (!loadingFirstPage)
            {
                                RepositionFakePlayerRanking();
            }
            else
            {
                                fakePlayerRanking.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Places the overlay on the player's real slot when that slot is visible. Otherwise it goes
    /// 100 units below the first visible slot when the player's rank is at or past that slot's
    /// ranking, or 100 units above when it is smaller. Constraining it to the scroll panel's bounds
    /// then holds it at the near edge. The constrain call's result decides whether the overlay is
    /// shown.
    /// </summary>
    private void RepositionFakePlayerRanking()
    {
        if (top == 1 && bottom == 1) // Only one page - the "you" rank includes the whole ranking
        {
            fakePlayerRanking.gameObject.SetActive(false);
        }
        else
        {
            if (realPlayerRanking && realPlayerRanking.Visible)
            {
                fakePlayerRanking.transform.position = realPlayerRanking.gameObject.transform.position;
            }
            else
            {
                var visibleRankSlot = VisibleRankSlot;
                if (visibleRankSlot)
                {
                    fakePlayerRanking.transform.position = visibleRankSlot.gameObject.transform.position;
                    fakePlayerRanking.transform.position += new Vector3(0, playerRank.Value >= visibleRankSlot.ranking ? -100 : 100, 0);
                }
            }
            // With soft border padding, the negated clip softness widens the margins by the
            // panel's softness on each side.
            var clipSoftness = scroll.panel.softBorderPadding ? -scroll.panel.clipSoftness : Vector2.zero;
            var margins = new Vector3(clipSoftness.y + fakePlayerRanking.widget.width * -2, clipSoftness.y, 0);
            var active = UnityUtils.ConstrainTargetToBounds(scroll.panel, fakePlayerRanking.transform, true, -margins, margins);
            fakePlayerRanking.gameObject.SetActive(active);
        }
    }

    /// <summary>
    /// Scrolls vertically so the given grid child lines up with centerReference, clamped to the
    /// scroll distance left. For example, with bounds extents.y 500, scale 1, drag max 0.8 and
    /// offset.y 300: ratio is 0.2 and range 1000 * 0.2 = 200, so the move is cut to 200.
    /// </summary>
    private void CenterOnChild(int nChild, bool spring = true)
    {
        var item = grid.transform.GetChild(nChild).GetComponent<RankingSlot>();
        bool animateSmoothly = grid.animateSmoothly;
        grid.animateSmoothly = false;
        // Positions are read right after an instant reposition, so they are final rather than
        // mid-animation.
        grid.Reposition();
        grid.animateSmoothly = animateSmoothly;
        float min, max;
        scroll.GetDragAmount(out min, out max);
        var offset = centerReference.position - item.transform.position;
        offset.x = 0;
        var ratio = offset.y > 0 ? 1 - max : -max;
        float range;
        range = scroll.bounds.extents.y * 2 * ratio * scroll.transform.lossyScale.y;
        if      (offset.y > 0 && offset.y > range)  offset.y = range;
        else if (offset.y < 0 && offset.y < range)  offset.y = range;
        if (spring)
        {
                        // Subtracting the transformed origin turns the world offset into a local
                        // direction, with no translation, for the SpringPanel target.
                        Vector3 vector = scroll.transform.InverseTransformPoint(offset) - scroll.transform.InverseTransformPoint(Vector3.zero);
            var sp = NGUITools.AddMissingComponent<SpringPanel>(scroll.gameObject);
            sp.enabled = true;
            sp.target = scroll.transform.localPosition + vector;
        }
        else
        {
                        scroll.MoveAbsolute(offset);
        }
    }

    /// <summary>
    /// Handles a ranking passed in as hidden. It infers the scroll direction and, when within
    /// nextPageThreshold of the loaded edge, drops the page at the opposite end and requests the
    /// adjacent range into the void page. Example going up with top 51, slot 60 and threshold 15: 9
    /// &lt;= 15, so ranks 26..50 are requested.
    /// </summary>
    internal void OnHidden(long slot)
    {
        if (loadingFirstPage)
            return;
        // With no earlier hidden slot, a hidden slot ranked after the first visible one means
        // moving toward rank 1. After that, a smaller ranking than the last hidden one means the
        // same.
        var goingUp          = lastHidden < 0 ? (VisibleRankSlot.ranking < slot) : (lastHidden > slot);
        var wouldGoUpTo      = top    - nextPageSize;
        var wouldGoDownTo    = bottom + nextPageSize;
        var isTopPage        = top <= 1;
        bool isBottomPage = nRanks.HasValue && bottom >= nRanks.Value;
        // lastHidden is only updated when more ranks can load in that direction, so it stays a
        // valid anchor at the edges.
        if (goingUp && !isTopPage || !goingUp && !isBottomPage)      lastHidden = slot;
        bool requestSent  = false;
        if (goingUp)
        {
            if (!isTopPage && (slot - top) <= nextPageThreshold)
            {
                requestedFrom = Math.Max(wouldGoUpTo, 1L);
                requestedTo   = top - 1;
                var page = VoidPage ?? BottomPage;
                if (page != null) page.Drop();
                CheckRealPlayerRankingLife();
                // Placeholders for the lower ranks must sort above the loaded slots.
                grid.onCustomSort = SortEntriesVoidUp;
                top = requestedFrom;
                // Recomputed from the pages left after the drop.
                bottom = BottomPage.to;
                requestSent = true;
            }
        }
        else
        {
            if (!isBottomPage && (bottom - slot) <= nextPageThreshold)
            {
                requestedFrom = bottom + 1;
                // Capped at nRanks when known. For example bottom 75, page size 25 and total 90
                // give 76..90.
                requestedTo   = nRanks.HasValue ? Math.Min(wouldGoDownTo, nRanks.Value) : wouldGoDownTo;
                var page = VoidPage ?? TopPage;
                if (page != null) page.Drop();
                CheckRealPlayerRankingLife();
                CheckRealPlayerRankingLife();
                // Placeholders for the following ranks sort below the loaded slots.
                grid.onCustomSort = SortEntriesVoidDown;
                top = TopPage.from;
                bottom = requestedTo;
                requestSent = true;
            }
        }
        if (requestSent)
        {
            ClientSession.instance.Send("SeasonRanking", requestedFrom, requestedTo);
            ClientSession.instance.OnMessage -= OnRankingPage;
            ClientSession.instance.OnMessage += OnRankingPage;
            // Placeholder slots for the requested range appear at once, and the reply later fills
            // this same page because it stays void.
            VoidPage.Create(this, grid.gameObject, slotPrefab, requestedFrom, requestedTo);
            RepositionGrid();
        }
    }

    /// <summary>
    /// Re-lays the grid instantly, then moves the scroll view by however far the first slot of
    /// lastHidden's page shifted. Placeholders inserted above the view therefore do not make the
    /// visible rows jump. With no such page the tracked position is zero both times and the scroll
    /// does not move.
    /// </summary>
    private void RepositionGrid()
    {
        Transform trackChildTransform = null;
        var page = GetPage(lastHidden);
        var firstItemOfPage = page != null ? page.items.FirstOrDefault() : null;
        trackChildTransform = firstItemOfPage == null ? null : firstItemOfPage.transform;
        bool animateSmoothly = grid.animateSmoothly;
        grid.animateSmoothly = false;
        Vector3 cachedPos = trackChildTransform == null ? Vector3.zero : trackChildTransform.position;
        grid.Reposition();
        Vector3 newCachedPos = trackChildTransform == null ? Vector3.zero : trackChildTransform.position;
        scroll.MoveAbsolute(cachedPos - newCachedPos);
        grid.animateSmoothly = animateSmoothly;
    }

    [System.Serializable]
    public class RankEvolutionSettings
    {
        [Tooltip("Use the up arrow")]
        public bool useRankUp;

        [Tooltip("Use the equals symbol")]
        public bool useRankSame;

        [Tooltip("Use the down arrow")]
        public bool useRankDown;
    }

    /// <summary>
    /// DisableButton strips the overlay slot's colliders; GoToPlayerRanks leaves it interactive.
    /// </summary>
    public enum PlayerRankVariation
    {
        DisableButton,
        GoToPlayerRanks
    }

    public enum PageInit
    {
        /// <summary>
        /// None means the initial scroll position for the current request has already been applied.
        /// </summary>
        None,
        TopRanks,
        PlayerRanks
    }
}
