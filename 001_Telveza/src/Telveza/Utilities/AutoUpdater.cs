namespace Telveza.Utilities
{
    /// <summary>
    /// ApplicationMgr.LoadUpdaters creates one of each concrete subclass, and RunUpdaters updates
    /// them once per frame.
    /// </summary>
    public abstract class AutoUpdater
    {
        public abstract void Update(float dt);
    }
}
