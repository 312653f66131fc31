namespace MqDBTools404 {
	[System.Runtime.InteropServices.Guid("AC25F5EB-4227-11D4-9703-00105AA730A1"), System.Runtime.InteropServices.TypeIdentifier("ac25f5e1-4227-11d4-9703-00105aa730a1", "MqDBTools404.cenDSConnectionReturnEnum")]
	public enum cenDSConnectionReturnEnum {
		cenDSNoAction = 0,
		cenDSEnsureOpenConnection = 1,
		cenDSRefreshConnection = 2,
	}
}
