/*
 * Platform supplier of an asynchronous SQLite connection, so shared code can reach the database.
 */
namespace ObbeVan.Services
{
    public interface ISQLite
    {
        SQLite.SQLiteAsyncConnection GetConnection();
    }
}
