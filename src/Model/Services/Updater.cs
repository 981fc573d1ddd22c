/*
 * Abstract contract to check, test and run an update for a path.
 */
namespace Model.Services
{
	public abstract class Updater
	{
		public abstract bool NeedToUpdate(string path);
		public abstract bool CanUpdate(string path);
		public abstract void Run(string path);
	}
}
