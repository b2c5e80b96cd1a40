using ObsaTra.Model.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObsaTra.Model.UltraLight
{
    public static class UltralightTools
    {
        /// <summary>
        /// Pairs each chunk of keys with its page: first pages in order, the default page for every
        /// chunk after them.
        /// </summary>
        public static List<KeyValuePair<UltraLightPage, List<Key>>> SplitToPages(List<Key> keys, List<UltraLightPage> firstPages, UltraLightPage defaultPage)
        {
            List<int> firstPagesSize = new List<int>();
            foreach (UltraLightPage firstPage in firstPages)
            {
                firstPagesSize.Add(firstPage.Cells.Count);
            }

            var pagesWithKeys = new List<KeyValuePair<UltraLightPage, List<Key>>>();
            int i = 0;
            // Every first page reached while keys remain gets a chunk, even an empty one, so chunks
            // stay paired with their first pages.
            foreach (List<Key> keyList in UltralightTools.Split(keys, firstPagesSize, defaultPage.Cells.Count))
            {
                UltraLightPage ultraLightPage;
                if (i < firstPages.Count)
                {
                    ultraLightPage = firstPages[i];
                }
                else
                {
                    ultraLightPage = defaultPage;
                }
                pagesWithKeys.Add(new KeyValuePair<UltraLightPage, List<Key>>(ultraLightPage, keyList));
                i++;
            }
            return pagesWithKeys;
        }

        /// <summary>
        /// Returns the page number of the page for the given sequence number. Page number starts at 1.
        /// </summary>
        /// <param name="sequenceNumber"></param>
        /// <param name="firstPages"></param>
        /// <param name="defaultPage"></param>
        /// <returns></returns>
        public static int GetPageNumber(int sequenceNumber, List<UltraLightPage> firstPages, UltraLightPage defaultPage)
        {
            // Without first pages the default page counts as page 1.
            if (firstPages == null || firstPages.Count == 0)
            {
                firstPages = new List<UltraLightPage>
                {
                    defaultPage
                };
            }

            int pageNumber = 0;
            int cellCount = 0;
            foreach (UltraLightPage firstPage in firstPages)
            {
                pageNumber++;
                cellCount += firstPage.Cells.Count;
                // sequenceNumber is 1-based: with first pages of 4 and 6 cells, 5 falls on page 2.
                if (cellCount >= sequenceNumber)
                {
                    return pageNumber;
                }
            }
            // A default page with no cells would divide by zero, so later numbers stay on the last
            // first page.
            if (defaultPage.Cells.Count <= 0)
            {
                return pageNumber;
            }
            // With first pages of 4 and 6 cells and 8 per default page, number 19: 2 + (19-10-1)/8
            // + 1 = 3.
            return pageNumber + ((sequenceNumber - cellCount - 1) / defaultPage.Cells.Count) + 1;
        }

        /// <summary>
        /// Returns the page which contains the Cell of the given sequence number
        /// </summary>
        /// <param name="sequenceNumber"></param>
        /// <param name="firstPages"></param>
        /// <param name="defaultPage"></param>
        /// <returns></returns>
        public static UltraLightPage GetPage(int sequenceNumber, List<UltraLightPage> firstPages, UltraLightPage defaultPage)
        {
            if (firstPages == null || firstPages.Count == 0)
            {
                return defaultPage;
            }

            int pageNumber = GetPageNumber(sequenceNumber, firstPages, defaultPage);

            if (pageNumber >= 1 && pageNumber <= firstPages.Count)
            {
                return firstPages[pageNumber - 1];
            }
            return defaultPage;
        }

        /// <summary>
        /// Takes first-page sizes in order, then slices the remainder into follow-page chunks; the
        /// last chunk may be short.
        /// </summary>
        public static List<List<Key>> Split(List<Key> source, List<int> firstPagesSize, int followPagesSize)
        {
            List<List<Key>> pagesWithKeys = new List<List<Key>>();

            int i = 0;
            foreach (int firstPageSize in firstPagesSize)
            {
                List<Key> keys = source.GetRange(i, Math.Min(firstPageSize, source.Count - i));
                if (i < source.Count)
                {
                    pagesWithKeys.Add(keys);
                    i += keys.Count;
                }
            }

            // A followPagesSize of zero would never advance i, so no follow-page chunks are made then.
            while (source.Count > i && followPagesSize > 0)
            {
                List<Key> keys = source.GetRange(i, Math.Min(followPagesSize, source.Count - i));
                pagesWithKeys.Add(keys);
                i += keys.Count;
            }
            return pagesWithKeys;
        }
    }
}
