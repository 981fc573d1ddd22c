// Stand-in for the IStream interface of the sessions wrapper assembly (SessionsWrapper), which is
// not available. Database.BinaryStream implements it to hand a .NET stream to native code; nothing
// in this code base calls through the interface, so it declares no members.
namespace SessionsWrapper
{
	public interface IStream
	{
	}
}
