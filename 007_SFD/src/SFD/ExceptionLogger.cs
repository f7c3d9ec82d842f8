/*
 * Declares the delegate types for dedicated-server command and info notification events.
 */
namespace SFD

{
    public delegate void DSCommandEvent(DSCommand eventCommand);
    public delegate void DSInfoNotificationEvent(DSInfoNotification eventInfo);
}
