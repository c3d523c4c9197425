/*
 * Contract for adding and removing observers that receive notifications.
 */
using System;

namespace GalroNex.Paterns.Observer
{
	public interface IObservable
	{
		void Register(IObserver anObserver);

		void UnRegister(IObserver anObserver);
	}
}
