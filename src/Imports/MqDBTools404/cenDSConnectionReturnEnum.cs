/*
 * Codes passed to GetConnection to choose how a data store's connection is handled.
 */
namespace MqDBTools404 {
	[System.Runtime.InteropServices.Guid("AC25F5EB-4227-11D4-9703-00105AA730A1")]
	public enum cenDSConnectionReturnEnum {
		cenDSNoAction = 0,
		cenDSEnsureOpenConnection = 1,
		cenDSRefreshConnection = 2,
	}
}
