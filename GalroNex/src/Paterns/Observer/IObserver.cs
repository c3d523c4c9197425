using System;

namespace GalroNex.Paterns.Observer {
    /// <summary>
    /// This interfaces defines the external observer
    /// </summary>
    public interface IObserver{
        //All clasees that are observing, should implement this function
        void Notify(object anObject);
    }
}
