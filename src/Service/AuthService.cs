using TinyServer.PO;

namespace TinyServer.Service
{
    class AuthService
    {
        static readonly AuthService instance = new AuthService();

        public static AuthService GetInstance()
        {
            return instance;
        }

        private AuthService()
        {
        }

        /// <summary>
        /// 授权检查：服务器未激活时，新终端不获授权
        /// </summary>
        public void CheckAndSetAuth(ref Terminal pc)
        {
            // Only an inactive server clears the mark; when activated, pcMark is left as passed
            // in.
            if (Activation.GetInstance().state != ActivationState.Activated)
            {
                pc.pcMark = 0;
            }
        }
    }
}
