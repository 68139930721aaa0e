/*
 * Hands out one shared IPitPlatformUtilsMgd for the process; it is created lazily under a lock, so
 * concurrent first calls still build a single RevitUtilsMgd.
 */
namespace PlatformUtilsMgd
{
    public class PlatformUtilsMgdFactory
    {
        static private IPitPlatformUtilsMgd m_Utils;
        static private readonly object m_Mutex = new object();

        static public IPitPlatformUtilsMgd GetPlatformUtilsMgd()
        {
            lock (m_Mutex)
            {
                if (m_Utils == null)
                {
                    m_Utils = new RevitUtilsMgd();
                }
            }

            return m_Utils;
        }

        /// <summary>
        /// Whichever overload runs first decides how the instance is built. Once it exists,
        /// pi_UiApp is ignored, so a UIApplication passed after a parameterless call never reaches
        /// it.
        /// </summary>
        static public IPitPlatformUtilsMgd GetPlatformUtilsMgd(Autodesk.Revit.UI.UIApplication pi_UiApp)
        {
            lock (m_Mutex)
            {
                if (m_Utils == null)
                {
                    if (pi_UiApp == null)
                    {
                        m_Utils = new RevitUtilsMgd();
                    }
                    else
                    {
                        m_Utils = new RevitUtilsMgd(pi_UiApp);
                    }
                }
            }

            return m_Utils;
        }
    }
}
