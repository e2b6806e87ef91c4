/*
 * Declares access to the stored Config with save and reset, a check for an active account, and a
 * cache of passwords keyed by string, with add, remove, lookup and presence checks.
 */
using RalbeTec.Core.Helpers;
using RalbeTec.Core.Model;
using RalbeTec.Core.Model.Settings;

namespace RalbeTec.Core.Services.Interface
{
    public interface IConfigService
    {
        Config GetConfig();
        void SaveConfig();

        void Reset();

        bool HasActiveRalbetecAccount();




        bool IsCredentialsCached(string key);
        void AddToCache(string key, string password);
        void RemoveFromCache(string key);

        string GetLocalCacheCreds(string key);



    }
}
