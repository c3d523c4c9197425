/*
 * Keeps registered observers as keys of a Hashtable and passes each object given to
 * NotifyObservers to every one of them. Hashtable.Add throws if the same observer is registered
 * twice.
 */
using System;
using System.Collections;

namespace GalroNex.Paterns.Observer
{
	/// <summary>
	/// Summary description for ObservableImpl.
	/// </summary>
	public class ObservableImpl : IObservable
	{
		protected Hashtable observers = new Hashtable();

		public ObservableImpl()
		{
		}

		public void Register(IObserver anObserver)
		{
			observers.Add(anObserver, anObserver);
		}

		public void UnRegister(IObserver anObserver)
		{
			observers.Remove( anObserver );
		}

		public void NotifyObservers ( object anObject )
		{
			foreach( IObserver observer in observers.Keys )
			{
				observer.Notify( anObject );
			}
		}
	}

}
