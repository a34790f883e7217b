// Stand-in for the Pri2 module framework, a host program: the module base class, and the host's
// side of it, which asks a module to register or to terminate and sees whether it confirmed.
namespace Ixvera.IFace.Pri2
{
    public abstract class Module
    {
        private bool mRegistered;

        private bool mTerminated;

        protected abstract void Register();

        protected abstract void Terminate();

        protected void ConfirmRegister()
        {
            mRegistered = true;
        }

        protected void ConfirmTerminate()
        {
            mTerminated = true;
        }

        /// <summary>
        /// Host side: asks the module to register, and tells whether it confirmed.
        /// </summary>
        public bool RequestRegister()
        {
            Register();
            return mRegistered;
        }

        /// <summary>
        /// Host side: asks the module to terminate, and tells whether it confirmed.
        /// </summary>
        public bool RequestTerminate()
        {
            Terminate();
            return mTerminated;
        }
    }
}
