using System.Collections;
using System.Collections.Generic;
using TinyServer.PO;
using TinyServer.TCPServer.RequestHandler.Policy;

namespace TinyServer.Service.Others
{
    /// <summary>
    /// key-uid  value-List&lt;Policy&gt; 用户策略，首次使用时从数据库读取
    /// </summary>
    class PolicyPool
    {
        static readonly PolicyPool instance = new PolicyPool();

        public static PolicyPool GetInstance()
        {
            return instance;
        }

        private readonly Hashtable htPolicies = new Hashtable();

        private PolicyPool()
        {
        }

        public List<Policy> GetUserPolicies(string uid)
        {
            // The lock also covers the database read, so concurrent first calls wait instead of
            // loading the same uid twice.
            lock (htPolicies.SyncRoot)
            {
                // A missing uid is loaded once and cached. An empty list is cached too, so later
                // calls skip the query.
                List<Policy> policies = htPolicies[uid] as List<Policy>;
                if (policies == null)
                {
                    policies = PolicyDao.GetUserPolicies(uid);
                    htPolicies[uid] = policies;
                }
                return policies;
            }
        }

        /// <summary>
        /// The user's policy of the given type, or null.
        /// </summary>
        public PolicyInfo GetPolicyInfo(string uid, int type)
        {
            // The first policy whose policyID equals type wins.
            return GetUserPolicies(uid).Find(p => p.policyID == type);
        }
    }
}
