/*
 * Keeps the refunds still awaiting an answer as one list in the local cache under a single key.
 * Every change reads the whole list, edits it and writes it back, and the lock makes that
 * read-modify-write atomic within this instance. YPayClientService adds and removes entries, and
 * RefundWorker reads them.
 */
using System.Collections.Generic;
using Plugin.Sdk.Interfaces;
using ZallaTix.Sdk.Models;

namespace ZallaTix.Sdk.Services
{
    /// <summary>
    /// Refunds not yet answered, kept in the local cache under one key.
    /// </summary>
    public class PendingRefundStore
    {
        private const string CacheKey = "sdk.PendingRefunds";

        private readonly ILocalCacheService _localCacheService;
        private readonly object             _lock = new object();

        public PendingRefundStore(ILocalCacheService localCacheService)
        {
            _localCacheService = localCacheService;
        }

        public void Add(PendingRefund refund)
        {
            lock (_lock)
            {
                // GetAll takes the same lock again, which C# lock allows on the thread that
                // already holds it.
                var refunds = GetAll();
                refunds.Add(refund);
                _localCacheService.Set(CacheKey, refunds);
            }
        }

        public void Remove(PendingRefund refund)
        {
            lock (_lock)
            {
                var refunds = GetAll();
                // Removal matches by Id, so it works on a list read back from the cache; an Id
                // that is not present leaves the list as it was.
                refunds.RemoveAll(r => r.Id == refund.Id);
                _localCacheService.Set(CacheKey, refunds);
            }
        }

        public List<PendingRefund> GetAll()
        {
            lock (_lock)
            {
                // A missing entry gives a new empty list, so callers never get null.
                return _localCacheService.Get<List<PendingRefund>>(CacheKey) ?? new List<PendingRefund>();
            }
        }
    }
}
