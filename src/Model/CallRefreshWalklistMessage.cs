/*
 * Messenger message carrying one bool, the modeChanged flag, which receivers read back through
 * Value.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace TalviBex.Model;

public class CallRefreshWalklistMessage : ValueChangedMessage<bool>
{
    public CallRefreshWalklistMessage(bool modeChanged) : base(modeChanged)
    {
    }
}
