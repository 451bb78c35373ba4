/*
 * Tests PageableContainer, which splits a supplier's items into fixed-size pages, along with the
 * suppliers it draws from. These are random access lists, forward-only cursors, and aggregates
 * that join containers or suppliers. The helper classes count how much of a source was read and
 * whether it was disposed. That shows whether a page came from the supplier or from the
 * container's cache, and when a supplier is released. The last two tests go through
 * PageableContainerService, which finds a container by session and ID, pages it for that session,
 * and disposes it when the service itself is disposed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;
using RENRALIO.EC.Persistence;
using RENRALIO.EC.Persistence.Query;
using RENRALIO.ECSystem;
using RENRALIO.ECSystem.Repository;
using RENRALIO.ECSystem.Session;
using RENRALIO.Exceptions;
using Xunit;

namespace RENRALIO.Tests.ECSystem
{
    /// <summary>
    /// PageableContainer with its data suppliers, and PageableContainerService, through which a
    /// session pages a registered container.
    /// </summary>
    public class PageableContainerTests
    {
        /// <summary>
        /// 0 to 24: at 10 per page this gives pages of 10, 10 and 5 items.
        /// </summary>
        private static readonly List<int> s_numbers = Enumerable.Range(0, 25).ToList();

        [Fact]
        public void PagesARandomAccessSupplier()
        {
            ECSession session = SessionManager.CreateSession(false, null);
            // The arguments are the owning session, the total count, the page size and the
            // supplier.
            using (PageableContainer<int> container = new PageableContainer<int>(session, s_numbers.Count, 10, new ListBasedRandomCursorDataSupplier<int>(s_numbers)))
            {
                Assert.Equal(25, container.Count);
                // 25 items at 10 a page, rounded up, gives 3 pages.
                Assert.Equal(3, container.PageCount);
                Assert.Equal(Enumerable.Range(0, 10), container.ElementsInCurrentPage);

                // Page indexes are zero-based.
                container.GotoPage(1);
                Assert.Equal(Enumerable.Range(10, 10), container.ElementsInCurrentPage);
                // From page 1, the first NextPage reaches page 2 and the second stays there, so
                // NextPage neither wraps nor throws on the last page.
                container.NextPage();
                container.NextPage();
                Assert.Equal(2, container.CurrentPage);
                Assert.Equal(Enumerable.Range(20, 5), container.ElementsInCurrentPage);
                container.PreviousPage();
                Assert.Equal(1, container.CurrentPage);
                container.FirstPage();
                // PreviousPage on page 0 likewise stays put.
                container.PreviousPage();
                Assert.Equal(0, container.CurrentPage);
                container.LastPage();
                Assert.Equal(2, container.CurrentPage);

                // The indexer counts over all items, not within the current page.
                Assert.Equal(13, container[13]);
                Assert.Equal(s_numbers, container.ElementsInAllPages);
                Assert.Equal(s_numbers, container.ToList());

                // GotoPage accepts 0 to PageCount - 1 and GetElement accepts 0 to Count - 1;
                // anything outside throws.
                Assert.Throws<ArgumentOutOfRangeException>(() => container.GotoPage(3));
                Assert.Throws<ArgumentOutOfRangeException>(() => container.GotoPage(-1));
                Assert.Throws<ArgumentOutOfRangeException>(() => container.GetElement(25));
                Assert.Throws<ArgumentOutOfRangeException>(() => container.GetElement(-1));
            }

            // A list given whole is one page.
            using (PageableContainer<int> container = new PageableContainer<int>((RepositoryConnection)null, s_numbers))
            {
                Assert.Equal(1, container.PageCount);
                Assert.Equal(s_numbers, container.ElementsInCurrentPage);
            }
        }

        [Fact]
        public void ReadsAForwardCursorOnlyAsFarAsNeeded()
        {
            // Read rises per item taken, and Finished is set when the enumeration ends or is
            // disposed.
            CountingSequence sequence = new CountingSequence(25);
            ForwardCursorDataSupplier<int> supplier = new ForwardCursorDataSupplier<int>(sequence);
            ECSession session = SessionManager.CreateSession(false, null);
            using (PageableContainer<int> container = new PageableContainer<int>(session, 25, 10, supplier))
            {
                Assert.False(container.HasRandomAccessDataSupplier);

                container.GotoPage(1);
                Assert.Equal(Enumerable.Range(10, 10), container.ElementsInCurrentPage);
                // Reaching page 1 took pages 0 and 1 from the cursor: 20 items, none of page 2.
                Assert.Equal(20, sequence.Read);

                // Pages read are kept, since the cursor cannot go back; the spent supplier is released.
                container.FirstPage();
                Assert.Equal(Enumerable.Range(0, 10), container.ElementsInCurrentPage);
                Assert.Equal(s_numbers, container.ElementsInAllPages);
                // Listing all pages took the last 5 items, so the sequence ended and the supplier
                // was disposed, and touching its Items now throws.
                Assert.Equal(25, sequence.Read);
                Assert.True(sequence.Finished);
                Assert.Throws<ObjectDisposedException>(() => supplier.Items);

                // The page range holds with a cursor too, and NextPage on the last page stays at
                // 2.
                Assert.Throws<ArgumentOutOfRangeException>(() => container.GotoPage(3));
                container.LastPage();
                container.NextPage();
                Assert.Equal(2, container.CurrentPage);
            }

            // An unknown count is worked out by reading to the end.
            CountingSequence unknown = new CountingSequence(25);
            using (PageableContainer<int> container = new PageableContainer<int>(session, -1, 10, new ForwardCursorDataSupplier<int>(unknown)))
            {
                // Reading Count runs the cursor to its end: 25 items, hence 3 pages.
                Assert.Equal(25, container.Count);
                Assert.Equal(3, container.PageCount);
                Assert.True(unknown.Finished);
                Assert.Equal(s_numbers, container.ElementsInAllPages);
            }
        }

        [Fact]
        public void CachesPagesAsTheCachedPageCountSays()
        {
            // 0 keeps the page read last only.
            CountingSupplier currentOnly = new CountingSupplier(s_numbers);
            // The cast picks the constructor taking a RepositoryConnection, and null leaves the
            // container without one. The fourth argument is the cached page count.
            using (PageableContainer<int> container = new PageableContainer<int>((RepositoryConnection)null, 25, 10, 0, currentOnly))
            {
                ReadPages(container, 0, 1, 0);
                // Visits 0, 1, 0 with no cache read three ranges, because returning to page 0
                // reads it again.
                Assert.Equal(3, currentOnly.RangesRead);
            }

            // 1 keeps one recently used page besides it: 0 and 1 are read, 0 is cached, 2 drops 1.
            CountingSupplier recent = new CountingSupplier(s_numbers);
            using (PageableContainer<int> container = new PageableContainer<int>((RepositoryConnection)null, 25, 10, 1, recent))
            {
                ReadPages(container, 0, 1, 0, 2, 1);
                // Four reads in all, for pages 0, 1, 2 and 1 again; the visit back to 0 was served
                // from the cache.
                Assert.Equal(4, recent.RangesRead);
            }

            // Negative keeps all pages, and the supplier is released once every page is held.
            CountingSupplier all = new CountingSupplier(s_numbers);
            using (PageableContainer<int> container = new PageableContainer<int>((RepositoryConnection)null, 25, 10, -1, all))
            {
                ReadPages(container, 0, 1, 0);
                // 0, 1, 0 read two ranges, the second visit to page 0 coming from the cache. With
                // page 2 unread the supplier stays open.
                Assert.Equal(2, all.RangesRead);
                Assert.False(all.Disposed);

                ReadPages(container, 2, 1);
                Assert.Equal(3, all.RangesRead);
                // Page 2 was the third and last range read, and page 1 came from the cache. Once
                // every page is held, the supplier is disposed.
                Assert.True(all.Disposed);
                Assert.Equal(s_numbers, container.ElementsInAllPages);
            }
        }

        [Fact]
        public void AggregateSuppliersJoinTheirParts()
        {
            // Containers built from whole lists, which the aggregate reads as consecutive parts.
            PageableContainer<int> first = new PageableContainer<int>((RepositoryConnection)null, new List<int> { 0, 1, 2 });
            PageableContainer<int> second = new PageableContainer<int>((RepositoryConnection)null, new List<int> { 3, 4, 5, 6 });
            using (PageableContainer<int> joined = new PageableContainer<int>((RepositoryConnection)null, -1, 2,
                new AggregateRandomAccessDataSupplier<int>(new List<PageableContainer<int>> { first, second })))
            {
                // Count -1 leaves the total to the aggregate: 3 + 4 = 7.
                Assert.Equal(7, joined.Count);
                joined.GotoPage(1);
                // Page 1 at size 2 covers indexes 2 and 3, straddling the end of the first part
                // and the start of the second.
                Assert.Equal(new[] { 2, 3 }, joined.ElementsInCurrentPage);
                Assert.Equal(Enumerable.Range(0, 7), joined.ElementsInAllPages);
            }
            // The aggregate owns its parts.
            Assert.True(first.Disposed);
            Assert.True(second.Disposed);

            CountingSupplier part = new CountingSupplier(new List<int> { 7, 8 });
            // A cursor over two suppliers, read in order: an array cursor yielding 5, 6, then the
            // counting supplier yielding 7, 8.
            AggregateForwardCursorDataSupplier<int> cursor = new AggregateForwardCursorDataSupplier<int>(
                new IPageableContainerDataSupplier<int>[] { new ForwardCursorDataSupplier<int>(new[] { 5, 6 }), part });
            using (PageableContainer<int> joined = new PageableContainer<int>((RepositoryConnection)null, -1, 3, cursor))
            {
                Assert.Equal(new[] { 5, 6, 7, 8 }, joined.ElementsInAllPages);
                // Four items at 3 per page make 2 pages.
                Assert.Equal(2, joined.PageCount);
            }
            // The counting part was disposed together with the cursor aggregate.
            Assert.True(part.Disposed);
        }

        [Fact]
        public void TheServiceFindsAContainerForItsSessionUntilItIsDisposed()
        {
            // Two sessions, so the lookups can show that a container is found only from the
            // session it was created with.
            ECSession session = SessionManager.CreateSession(false, null);
            ECSession otherSession = SessionManager.CreateSession(false, null);
            CountingSupplier supplier = new CountingSupplier(s_numbers);
            // Not in a using block, because the service's Dispose has to be what disposes it.
            PageableContainer<int> container = new PageableContainer<int>(session, 25, 10, supplier);
            using (PageableContainer<int> withoutSession = new PageableContainer<int>((RepositoryConnection)null, s_numbers))
            {
                Assert.Same(container, PageableContainerService.FindContainer(session, container.ID));
                Assert.Null(PageableContainerService.FindContainer(otherSession, container.ID));
                // Without a session the lookup finds nothing for a container that has one.
                Assert.Null(PageableContainerService.FindContainer(null, container.ID));
                // A container created without a session is found from any session.
                Assert.Same(withoutSession, PageableContainerService.FindContainer(otherSession, withoutSession.ID));
            }

            PageableContainerService service = new PageableContainerService();
            // Attach binds the service to the container that the session can see under this ID;
            // the calls after it act on that container.
            service.Attach(session, container.ID);
            service.GotoPage(1);
            // The service's elements are compared as objects, so both sides are cast to object.
            Assert.Equal(Enumerable.Range(10, 10).Cast<object>(), service.ElementsInCurrentPage().Cast<object>());
            Assert.Equal(1, service.CurrentPage());
            Assert.Equal(25, service.Count());
            Assert.Equal(3, service.PageCount());
            Assert.Equal(10, service.PageSize());
            // GetElement counts over all items, so index 24 is reached while page 1 is current.
            Assert.Equal(24, service.GetElement(24));
            // A plain container has no DataSet views.
            Assert.Throws<ProgrammerException>(() => service.GetAllAsDataSet());
            // Attaching from a session that cannot see the container fails with
            // EnvironmentalException.
            Assert.Throws<EnvironmentalException>(() => new PageableContainerService().Attach(otherSession, container.ID));

            // The service session ends: the container is disposed and unregistered.
            service.Dispose();
            Assert.True(container.Disposed);
            // Disposal reached the supplier too, the container left the registry, and further
            // reads throw ObjectDisposedException.
            Assert.True(supplier.Disposed);
            Assert.Null(PageableContainerService.FindContainer(session, container.ID));
            Assert.Throws<ObjectDisposedException>(() => container.GetElement(0));
        }

        [Fact]
        public void TheServiceGivesTheDataSetViewsOfAContainerThatExposesThem()
        {
            // A small schema with one class, Pump, that has a string property Tag; five instances,
            // P0 to P4, are made from it.
            CCFWork schema = new CCFWork("PageableContainerTests", 1, 0, "pct");
            CCLan pump = new CCLan("Pump", false);
            pump.Add(new ECProperty("Tag", CCLObj.CCLObj.StringType));
            schema.AddClass(pump);
            List<ICCLInstance> pumps = new List<ICCLInstance>();
            for (int i = 0; i < 5; ++i)
            {
                ICCLInstance instance = pump.CreateInstance();
                instance.SetAsString("Tag", "P" + i);
                pumps.Add(instance);
            }
            ECQuery query = new ECQuery(new ICCLan[] { pump });
            query.SelectClause.SelectAllProperties = true;
            // QueryResults is a pageable container over the instances. The page contents below
            // show a page size of 2, so the 5 pumps fall into pages of 2, 2 and 1.
            QueryResults results = new QueryResults(null, pumps.Count, new ECQuerySettings(2, LoadModifiers.None, null),
                new ListBasedRandomCursorDataSupplier<ICCLInstance>(pumps), query);

            PageableContainerService service = new PageableContainerService();
            // Created without a connection, the results can be attached from a brand-new session.
            service.Attach(SessionManager.CreateSession(false, null), results.ID);
            service.GotoPage(2);

            // Page 2 at 2 per page holds only index 4, hence the single row P4. The table is named
            // after the class and the column after the property.
            Assert.Equal(new object[] { "P4" }, service.GetPageAsDataSet().Tables["Pump"].Rows.Cast<DataRow>().Select(r => r["Tag"]));
            Assert.Equal(new object[] { "P0", "P1", "P2", "P3", "P4" }, service.GetAllAsDataSet().Tables["Pump"].Rows.Cast<DataRow>().Select(r => r["Tag"]));
            service.Dispose();
            // Disposing the service disposed the results container too.
            Assert.True(results.Disposed);
        }

        /// <summary>
        /// Visits each page and checks its contents, assuming 25 items at 10 per page.
        /// </summary>
        private static void ReadPages(PageableContainer<int> container, params int[] pages)
        {
            foreach (int page in pages)
            {
                container.GotoPage(page);
                // Math.Min trims the last page: for page 2, 25 - 20 = 5 items, 20 to 24.
                Assert.Equal(Enumerable.Range(page * 10, Math.Min(10, 25 - page * 10)), container.ElementsInCurrentPage);
            }
        }

        /// <summary>
        /// A sequence of numbers that counts how far it was read.
        /// </summary>
        private class CountingSequence : IEnumerable<int>
        {
            /// <summary>
            /// The sequence yields 0 to m_count - 1.
            /// </summary>
            private readonly int m_count;

            public CountingSequence(int count)
            {
                m_count = count;
            }

            public int Read { get; private set; }

            public bool Finished { get; private set; }

            public IEnumerator<int> GetEnumerator()
            {
                // The finally block runs when the loop completes and also when the enumerator is
                // disposed early, so Finished is set either way.
                try
                {
                    for (int i = 0; i < m_count; ++i)
                    {
                        // Counted before the item is yielded, so Read equals the number of items
                        // the consumer has taken.
                        ++Read;
                        yield return i;
                    }
                }
                finally
                {
                    Finished = true;
                }
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }

        /// <summary>
        /// A list-based random access supplier that counts the ranges read and its disposal.
        /// </summary>
        private class CountingSupplier : IPageableContainerRandomAccessDataSupplier<int>
        {
            private readonly ListBasedRandomCursorDataSupplier<int> m_list;

            public CountingSupplier(IList<int> items)
            {
                m_list = new ListBasedRandomCursorDataSupplier<int>(items);
            }

            public int RangesRead { get; private set; }

            public bool Disposed { get; private set; }

            public int Count
            {
                get { return m_list.Count; }
            }

            public IEnumerable<int> Items
            {
                get { return m_list.Items; }
            }

            public IEnumerable<int> ItemsInRange(int index, int count)
            {
                // Counted per call rather than per item, so RangesRead is the number of page
                // reads.
                ++RangesRead;
                return m_list.ItemsInRange(index, count);
            }

            public void Dispose()
            {
                // Recorded before the call is passed on to the wrapped list.
                Disposed = true;
                m_list.Dispose();
            }
        }
    }
}
