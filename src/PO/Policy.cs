namespace TinyServer.PO
{
    public enum PolicyState
    {
        NORMAL,
        DELETE,
    }

    public class PolicyInfo
    {
        public const int POLICY_TYPE_DEFAULT = 0;

        public string additional;
    }

    /// <summary>
    /// One row of tbl_policy; policyID is the policy's type.
    /// </summary>
    public class Policy : PolicyInfo
    {
        public int policyID;
        public string time;
        public PolicyState state;
    }
}
