/*
 * Contract for a registry that maps state types to a control type and a binder type, and creates
 * instances from those registrations.
 */
using System;

namespace Jallador.Control
{
	public interface IUserInterfaceBinderManager
	{
		void Register(Type stateType, Type uiControlType, Type binderType);
		ControlBinderInfo GetMatchingTypes(Type stateType);
		object CreateMatchingControl(Type stateType);
		IUserInterfaceStateBinder CreateMatchingBinder(Type stateType);
        void CreateControlAndBinder(Type stateType, out object control, out IUserInterfaceStateBinder binder);
    }
}
