/*
 * Caches the detail text of blame hunks and links each hunk to the hunks it came from, so the
 * chain can be walked backwards and forwards. Update starts a new chain by dropping every entry
 * and storing one root item. UpdatePrev then attaches earlier hunks to an item, splitting the
 * content among them. Each earlier item points back to its item through NextItem, and every item
 * is also indexed by its hunk.
 */
using CalreTia.Git.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GitLineCodeLens.Controls {
    class HunkDetailCache {
        readonly Dictionary<GitLineHunk, HunkDetailItem> _dic = new Dictionary<GitLineHunk, HunkDetailItem>();
        HunkDetailItem _item;

        public void Clear() {
            _dic.Clear();
            _item = null;
        }

        public bool TryGet(GitLineHunk hunk, out HunkDetailItem value) =>
            _dic.TryGetValue(hunk, out value);

        public HunkDetailItem Get(GitLineHunk hunk) {
            if (!_dic.TryGetValue(hunk, out var v))
                return null;
            return v;
        }

        public void Update(GitLineHunk hunk, string content) {
            // Any earlier chain is discarded, so only the new root and the items added later
            // through UpdatePrev can be found.
            _dic.Clear();
            _item = new HunkDetailItem {
                Content = content,
                Hunk = hunk
            };
            _dic[hunk] = _item;
        }

        public void UpdatePrev(HunkDetailItem item, IEnumerable<GitLineHunk> hunks, string content) {
            // For empty input the method returns early, so PrevHunks keeps its old value instead
            // of becoming an empty list.
            if (hunks == null || !hunks.Any()) {
                return;
            }
            var items = new List<HunkDetailItem>();
            var commitCount = hunks.Select((r) => r.Commit.SHA).Distinct().Count();
            // When every hunk has the same commit, one item holds the whole content under the
            // first hunk.
            if (commitCount == 1) {
                var n = new HunkDetailItem {
                    NextItem = item,
                    Content = content,
                    Hunk = hunks.First()
                };
                items.Add(n);
                _dic[n.Hunk] = n;
            }
            else if (content != null) {
                using var sr = new System.IO.StringReader(content);
                int i = 0;
                HunkDetailItem newItem = null;
                var sb = new System.Text.StringBuilder();
                while (sr.Peek() != -1) {
                    var line = sr.ReadLine();
                    var hunk = hunks.ElementAtOrDefault(i);
                    if (hunk != null) {
                        if (newItem?.Hunk?.Commit.SHA != hunk.Commit.SHA) {
                            if (newItem != null) {
                                newItem.Content = sb.ToString();
                                sb.Clear();
                                items.Add(newItem);
                                _dic[newItem.Hunk] = newItem;
                            }
                            sb.Append(line);
                            newItem = new HunkDetailItem {
                                NextItem = item,
                                Hunk = hunk
                            };
                        }
                        else {
                            sb.Append('\n');
                            sb.Append(line);
                        }
                    }
                    i++;
                }
                // This flushes the last group, which the loop never closes.
                if (newItem != null) {
                    newItem.Content = sb.ToString();
                    sb.Clear();
                    items.Add(newItem);
                    _dic[newItem.Hunk] = newItem;
                }
            }
            // If the content is null and there are several commits, this is an empty list.
            item.PrevHunks = items;
        }

        public string GetPrevContent(HunkDetailItem item) {
            // Returns null when nothing is attached, and an empty string when the list is empty.
            if (item?.PrevHunks == null)
                return null;
            var lst = new List<string>();
            foreach (var it in item.PrevHunks) {
                if (it != null) {
                    lst.Add(it.Content);
                }
            }
            return string.Join("\n", lst);
        }
    }

    class HunkDetailItem {
        int? _count;

        /// <summary>
        /// True only for exactly one previous item; HasManyPrev covers more than one.
        /// </summary>
        public bool HasPrev => PrevHunks != null && PrevHunks.Count() == 1;

        public bool HasManyPrev => PrevHunks != null && PrevHunks.Count() > 1;

        public bool HasNext => NextItem != null;

        public bool PrevChecked { get; set; } = false;

        public HunkDetailItem NextItem { get; set; }

        public IEnumerable<HunkDetailItem> PrevHunks { get; set; }

        public string Content { get; set; }

        /// <summary>
        /// Counted on the first read and then kept, so later changes to Content do not update it.
        /// </summary>
        public int LineCount => _count ?? (_count = Utilities.LineCount(Content)).Value;

        public GitLineHunk Hunk { get; set; }
    }
}
