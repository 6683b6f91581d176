namespace Zenlavia.Common
{
    /// <summary>
    /// Serves as object whose elements should bring all parameters that
    /// could be used by specialized frames within radgraf application
    /// </summary>
    public class FrameInitializationParams
    {
        /// <summary>
        /// Creates new instance of the FrameInitializationParams object according to parameters
        /// </summary>
        public FrameInitializationParams()
        {
         
        }
    }
}
