/*
 * Groups the names of the three files that make up a signed firmware package: master, certificate
 * and signature. Each is a settable string property with its own private field, and no check is
 * made on assigned values.
 */
namespace Fenvevo.Device.Controllers.FirmwareController.ModelHandling
{
	public class DigitalSignatureFiles
	{
		private string masterFile;
		private string certificateFile;
		private string signatureFile;

		/// <summary>Master file</summary>
		public string MasterFile
		{
			get { return masterFile; }
			set { masterFile = value; }
		}

		/// <summary>Certificate file</summary>
		public string CertificateFile
		{
			get { return certificateFile; }
			set { certificateFile = value; }
		}

		/// <summary>Signature file</summary>
		public string SignatureFile
		{
			get { return signatureFile; }
			set { signatureFile = value; }
		}
	}	 
}
