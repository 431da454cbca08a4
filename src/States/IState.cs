/*
 * Lifecycle contract for game states: set up, tear down, per-frame update in seconds.
 */
namespace States
{
	public interface IState
	{
		void Initialize();
		void Uninitialize();
		void Update(float timeInSeconds);	
	}
}
