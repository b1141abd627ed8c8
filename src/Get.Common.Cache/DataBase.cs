using LiteDB;

namespace Get.Common.Cache
{
    /// <summary>
    /// A local cache in one LiteDB file. The file is opened for each operation only,
    /// so it stays usable by the next start of the plug-in.
    /// </summary>
    public class DataBase
    {
        private readonly LiteDatabase _database;

        public DataBase(string path)
        {
            _database = new LiteDatabase(new ConnectionString { Filename = path, Connection = ConnectionType.Shared }) { UtcDate = true };
        }

        public LiteDatabaseCollection<TKey, TValue> CreateNewCollection<TKey, TValue>(string name)
        {
            return new LiteDatabaseCollection<TKey, TValue>(_database.GetCollection<LiteDatabaseCollection<TKey, TValue>.Entry>(name));
        }
    }
}
