namespace Zenlavia.Common
{
    /// <summary>
    /// Interface defining structure of specialized frame's container
    /// </summary>
    public interface IBaseFrameContainer
    {
        /// <summary>
        /// Sets active plugin frame
        /// </summary>
        /// <param name="frame">Active plugin frame</param>
        void SetActiveFrame(IBaseFrame frame);

        /// <summary>
        /// Sends message object to specialized frame
        /// </summary>
        /// <param name="messageObject">Message object</param>
        void SendMessage(object messageObject);
    }
}
