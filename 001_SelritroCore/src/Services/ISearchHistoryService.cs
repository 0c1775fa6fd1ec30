/*
 * Declares search history: add plain or typed entries, read all entries or one type, clear one
 * type, and Save explicitly.
 */
using System.Collections.Generic;
using Selritro.Core.Models;

namespace Selritro.Core.Services
{
    public interface ISearchHistoryService
    {
        void Add(string search);
        void Add(SearchHistoryType type, SuggestSearch search);
        List<SuggestSearch> Get();
        List<SuggestSearch> Get(SearchHistoryType type);
        void Save();
        void Clear(SearchHistoryType type);
    }
}
