/*
 * One synchronous Close call that ends the application.
 */
namespace LeadershipOIApp.Services.Interfaces
{
	public interface ICloseApplication
	{ 
		void Close();
	}
}
