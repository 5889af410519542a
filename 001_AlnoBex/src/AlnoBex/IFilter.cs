/*
 * Defines four tag kinds and a filter contract: a per-entry match test plus a change event.
 */
using System;
using AlnoBex.Models;

namespace AlnoBex
{
    public enum ETagType
    {
        Text, Bool, Int, Enum
    }

    public interface IFilter
    {
        event EventHandler FilterChanged;
        bool EntryMatchesSearch(EntryDescriptor entryDescriptor);
    }
}
