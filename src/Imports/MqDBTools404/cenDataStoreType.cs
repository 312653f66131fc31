/*
 * Kinds of data store, used to pick a store by type from a project's stores; each member is a
 * distinct single bit, from 1 up to 0x20000.
 */
namespace MqDBTools404 {
	[System.Runtime.InteropServices.Guid("AC25F5E6-4227-11D4-9703-00105AA730A1")]
	public enum cenDataStoreType {
		cenClientDB = 1,
		cenAdmin = 2,
		cenLibrary = 4,
		cenLicenses = 8,
		cenUsers = 0x10,
		cenDat = 0x20,
		cenDef = 0x40,
		cenUsr = 0x80,
		cenWeb = 0x100,
		cenSystemDB = 0x200,
		cenTemplateDB = 0x400,
		cenCensusServer = 0x800,
		cenAdminServer = 0x1000,
		cenCenslibServer = 0x2000,
		cenTemp = 0x4000,
		cenAny = 0x8000,
		cenSecuredDB = 0x10000,
		cenAuth = 0x20000,
	}
}
