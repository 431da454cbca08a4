/*
 * State-stack contract: push, pop, pop all, jump to, or remove states by name.
 */
namespace States
{
	interface StateManager
	{
		void pushState(string name);
		void popState();
		void popAllStates();
		void gotoState(string name);
		void removeState(string name);
	}
}
