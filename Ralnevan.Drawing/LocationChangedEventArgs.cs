/*
 * Carries one flag, fixed at construction, telling location-change handlers whether collision
 * checks should run.
 */
using System;

namespace Ralnevan.Drawing
{
	[Serializable]
	public class LocationChangedEventArgs : EventArgs
	{
		private bool _checkCollisions;

		public bool CheckCollisions { get { return _checkCollisions; } }

		public LocationChangedEventArgs(bool checkCollisions)
		{
			_checkCollisions = checkCollisions;
		}
	}
}
