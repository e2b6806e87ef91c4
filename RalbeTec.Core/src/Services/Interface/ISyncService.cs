/*
 * Declares two async jobs: syncing FTP accounts and deleting all of them.
 */
using System.Threading.Tasks;

namespace RalbeTec.Core.Services.Interface
{
    public interface ISyncService
    {
      
          Task  SyncFtpAccounts();
             Task DeleteAllFtpAccounts();



    }
}
