/*
 * Defines the public integer enumerations for settings such as certificate store kind, proxy and
 * firewall type, authentication scheme, sort order and site template. Every member has an explicit
 * value, and in each enum the values run from 0 without gaps. A stored int therefore maps to a
 * member only when it lies between 0 and that enum's highest value.
 */
namespace nsoftware.InSP {

	/// <summary>
	/// File and blob variants mostly sit next to each other, for example cstPFXFile 2 and
	/// cstPFXBlob 3. The SSH public key pair is 13 and 10, though, so the blob value cannot be
	/// found by adding 1 to the file value.
	/// </summary>
	public enum CertStoreTypes : int {
		cstUser = 0,
		cstMachine = 1,
		cstPFXFile = 2,
		cstPFXBlob = 3,
		cstJKSFile = 4,
		cstJKSBlob = 5,
		cstPEMKeyFile = 6,
		cstPEMKeyBlob = 7,
		cstPublicKeyFile = 8,
		cstPublicKeyBlob = 9,
		cstSSHPublicKeyBlob = 10,
		cstP7BFile = 11,
		cstP7BBlob = 12,
		cstSSHPublicKeyFile = 13,
	}

	public enum ColumnUpdateOps : int {
		cmoAdd = 0,
		cmoDelete = 1,
		cmoUpdate = 2,
	}

	public enum FirewallTypes : int {
		fwNone = 0,
		fwTunnel = 1,
		fwSOCKS4 = 2,
		fwSOCKS5 = 3,
	}

	/// <summary>
	/// All eight *AuthSchemes enums share these names and values, so a cast through int keeps the
	/// scheme. authNone is 3, not 0, so an unset field of any of them (default 0) means authBasic.
	/// </summary>
	public enum ProxyAuthSchemes : int {
		authBasic = 0,
		authDigest = 1,
		authProprietary = 2,
		authNone = 3,
		authNtlm = 4,
		authNegotiate = 5,
	}

	public enum ProxySSLTypes : int {
		psAutomatic = 0,
		psAlways = 1,
		psNever = 2,
		psTunnel = 3,
	}

	public enum SpadminAuthSchemes : int {
		authBasic = 0,
		authDigest = 1,
		authProprietary = 2,
		authNone = 3,
		authNtlm = 4,
		authNegotiate = 5,
	}

	public enum SpadminSiteLevels : int {
		slSiteCollection = 0,
		slSite = 1,
	}

	public enum SpdocumentsAuthSchemes : int {
		authBasic = 0,
		authDigest = 1,
		authProprietary = 2,
		authNone = 3,
		authNtlm = 4,
		authNegotiate = 5,
	}

	public enum SplistAuthSchemes : int {
		authBasic = 0,
		authDigest = 1,
		authProprietary = 2,
		authNone = 3,
		authNtlm = 4,
		authNegotiate = 5,
	}

	public enum SpsearchAuthSchemes : int {
		authBasic = 0,
		authDigest = 1,
		authProprietary = 2,
		authNone = 3,
		authNtlm = 4,
		authNegotiate = 5,
	}

	public enum SpsearchSearchTypes : int {
		stString = 0,
		stMSSQLFT = 1,
	}

	public enum SpsearchSharePointVersions : int {
		spvWSS2007 = 0,
		spvMOSS2007 = 1,
		spvSharePointFoundation2010 = 2,
		spvSharePointServer2010 = 3,
		spvSharePointFoundation2013 = 4,
		spvSharePointServer2013 = 5,
	}

	public enum SpsiteAuthSchemes : int {
		authBasic = 0,
		authDigest = 1,
		authProprietary = 2,
		authNone = 3,
		authNtlm = 4,
		authNegotiate = 5,
	}

	public enum SpviewAuthSchemes : int {
		authBasic = 0,
		authDigest = 1,
		authProprietary = 2,
		authNone = 3,
		authNtlm = 4,
		authNegotiate = 5,
	}

	public enum SpworkflowAuthSchemes : int {
		authBasic = 0,
		authDigest = 1,
		authProprietary = 2,
		authNone = 3,
		authNtlm = 4,
		authNegotiate = 5,
	}

	public enum TOwnerTypes : int {
		otUser = 0,
		otGroup = 1,
	}

	public enum TSortBies : int {
		sbNone = 0,
		sbAscending = 1,
		sbDescending = 2,
	}

	public enum TWebTemplates : int {
		wtTeamSite = 0,
		wtBlankSite = 1,
		wtDocumentWorkspace = 2,
		wtBasicMeetingWorkspace = 3,
		wtBlankMeetingWorkspace = 4,
		wtDecisionMeetingWorkspace = 5,
		wtSocialMeetingWorkspace = 6,
		wtMultipageMeetingWorkspace = 7,
		wtBlogSite = 8,
		wtWikiSite = 9,
		wtBasicGroupWorkSite = 10,
		wtBlankGroupWorkSite = 11,
		wtCustomSite = 12,
	}

}
