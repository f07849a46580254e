using Telveza.Interface;

namespace Telveza.Application
{
    /// <summary>
    /// Starts the game by loading up the basic main menu
    /// </summary>
    class DefaultStartup : IStartup
    {
        #region IStartup Members

        public void RunGame()
        {
            // Launch runs straight into the main menu.
            ApplicationMgr.Instance.CurrentPerspective = new MainMenu();
        }

        #endregion
    }
}
