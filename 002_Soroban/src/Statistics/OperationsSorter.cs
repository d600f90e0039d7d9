using System;
using System.Collections.Generic;
using System.Linq;
using Soroban.Generators;

namespace Soroban.Statistics
{
	/// <summary>
	/// Sorts operations of a topic from worst to best,
	/// subdividing the list into groups.
	/// </summary>
	sealed class OperationsSorter
	{
		public class Entry
		{
			public OpCode Operation;
			public OperationEntry Attributes;
			public int EffectiveRating;
			public bool IsInteresting;
			public int GroupIndex;
		}

		public OperationsSorter(OperationTable table, Topic topic, DateTime currentTime,
			int maxInterestingRating, float ratingReductionPerDay)
		{
			this.table = table;
			this.topic = topic;
			this.currentTime = currentTime;
			this.ratingReductionPerDay = ratingReductionPerDay;
			this.maxInterestingRating = maxInterestingRating;
			Run();
		}


		public IEnumerable<Entry> GetResults()
		{
			return list;
		}


		private void Run()
		{
			CreateList();
			// The order is worst rating first, ties broken by older update first, and zero-operand
			// operations always come last.
			list.Sort(Compare);
			MarkGroups();

			// Zero-operand entries are never interesting and sort last; if the first entry is not
			// interesting, no entry is.
			if (!list[0].IsInteresting)
			{
				PatchInteresting();
			}
		}

		private void CreateList()
		{
			list = new List<Entry>(topic.ValidOpCodes.Count());
			foreach (OpCode op in topic.ValidOpCodes)
			{
                Entry entry = new Entry { Operation = op };
				entry.Attributes = table[op];
				entry.EffectiveRating = entry.Attributes.CalcEffectiveRating(currentTime, ratingReductionPerDay);
				// maxInterestingRating is the pupil's level: operations rated at or below it count
				// as weak.
				entry.IsInteresting = op.Through != 0 && entry.EffectiveRating <= maxInterestingRating;
				list.Add(entry);
            }
        }

		private int Compare(Entry first, Entry second)
		{
			// Operations with operand 0 are "forced" to be last, because
			// they are not interesting to work with, not an actual operation
			if (first.Operation.Through == 0 || second.Operation.Through == 0)
			{
				// Two zero-operand entries compare equal here, so they share a group.
				return second.Operation.Through - first.Operation.Through;
			}
			if (first.EffectiveRating != second.EffectiveRating)
			{
				return first.EffectiveRating - second.EffectiveRating;
			}
			return DateTime.Compare(first.Attributes.LastRatingUpdate, second.Attributes.LastRatingUpdate);
		}


		private void MarkGroups()
		{
			Entry prev = null;
			foreach (Entry entry in list)
			{
				if (prev == null)
				{
					entry.GroupIndex = 0;
				}
				else if (Compare(prev, entry) == 0)
                {
					entry.GroupIndex = prev.GroupIndex;
                }
				else
				{
					entry.GroupIndex = prev.GroupIndex + 1;
				}
				prev = entry;
			}
		}


		// When no operation is interesting, every non-zero operation
		// is marked as interesting so that exercises can still be generated.
		private void PatchInteresting()
		{
			foreach (Entry entry in list)
			{
				if (entry.Operation.Through != 0)
				{
					entry.IsInteresting = true;
				}
			}
		}


		private OperationTable table;
		private DateTime currentTime;
		private float ratingReductionPerDay;
		private int maxInterestingRating;
		private List<Entry> list;
		private Topic topic;
	}
}
