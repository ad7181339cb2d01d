/*
 * Events client: fetches every event or a single event by id from the chosen DataSource, reporting
 * a ResponseStatus through a callback, and increments an event by an unsigned step count.
 */
namespace GooglePlayGames.BasicApi.Events
{
    public enum EventVisibility
    {
        Hidden = 1,
        Revealed = 2
    }

    public interface IEventsClient
    {
        void FetchAllEvents(
            DataSource source,
            System.Action<ResponseStatus, System.Collections.Generic.List<IEvent>> callback);

        void FetchEvent(
            DataSource source,
            string eventId,
            System.Action<ResponseStatus, IEvent> callback);

        void IncrementEvent(string eventId, uint stepsToIncrement);
    }
}
