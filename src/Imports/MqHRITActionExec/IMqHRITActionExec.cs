/*
 * Contract for action execution. PerformActions works on a project through the application object.
 * The two Add methods take resource and action data stores and an event type, plus either an
 * employee ID or a resource ID with its status.
 */
namespace MqHRITActionExec {
	using System;
	using System.Runtime.InteropServices;
	
	
	[Guid("9DF6E05B-91D8-4e6d-9ADA-BB45A9EA243B")]
	public interface IMqHRITActionExec {
		
		void PerformActions(MqCenX20.CMqProject project, MqCenX20.IMqCenApp cenApp);

		void AddActionsToBeExecuted(
					MqDBTools404.CMqDataStore resourcesDat, 
					MqDBTools404.CMqDataStore actionsDat, 
					int employeeID, 
					actionEventType type, 
					MqCenX20.IMqCenApp cenApp);

		void AddActionsToBeExecutedByResource(
				MqDBTools404.CMqDataStore resourcesDat, 
				MqDBTools404.CMqDataStore actionsDat, 
				int resourceID, 
				int resourceStatus, 
				actionEventType type, 
				MqCenX20.IMqCenApp cenApp);
	}
}
