namespace ElbeNo.Pattern
{
    /// <summary>
    /// Told by an Observer when the source it watches has changed.
    /// </summary>
    public interface IObserverListener
    {
        void ObserverChanged(object source);
    }
}
