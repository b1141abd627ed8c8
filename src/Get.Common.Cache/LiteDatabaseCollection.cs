using System.Collections.Generic;
using System.Linq;
using LiteDB;

namespace Get.Common.Cache
{
    /// <summary>
    /// A persistent dictionary kept in one collection of the LiteDB file.
    /// </summary>
    public class LiteDatabaseCollection<TKey, TValue>
    {
        public class Entry
        {
            public TKey Id { get; set; }
            public TValue Value { get; set; }
        }

        private readonly ILiteCollection<Entry> _collection;

        internal LiteDatabaseCollection(ILiteCollection<Entry> collection)
        {
            _collection = collection;
        }

        public int Count => _collection.Count();

        public void AddOrUpdate(TKey key, TValue value) => _collection.Upsert(new Entry { Id = key, Value = value });

        public bool Remove(TKey key) => _collection.Delete(ToId(key));

        public bool Contains(TKey key) => _collection.FindById(ToId(key)) != null;

        /// <summary>A copy of the entries, so the caller may remove entries while it goes through them.</summary>
        public Dictionary<TKey, TValue> GetAll() => _collection.FindAll().ToDictionary(x => x.Id, x => x.Value);

        public int RemoveAll() => _collection.DeleteAll();

        private static BsonValue ToId(TKey key) => BsonMapper.Global.Serialize(key);
    }
}
