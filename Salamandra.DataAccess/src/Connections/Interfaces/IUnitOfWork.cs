namespace Salamandra.DataAccess.Connections.Interfaces
{
    /// <summary>
    /// A transaction boundary: BeginTransaction, then either Commit or Rollback.
    /// </summary>
    public interface IUnitOfWork
    {
        void BeginTransaction();
        void Commit();
        void Rollback();
    }
}
