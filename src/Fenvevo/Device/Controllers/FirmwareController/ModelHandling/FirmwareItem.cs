/*
 * Holds one firmware entry: a key, the model names it applies to, and several descriptive strings.
 * All of these are fixed at construction in readonly fields and exposed through get-only
 * properties. ModelHandler builds one item per firmware element of Firmwares.xml, and fills absent
 * optional attributes with empty strings.
 */
using System;

namespace Fenvevo.Device.Controllers.FirmwareController.ModelHandling
{
	public class FirmwareItem
	{
		private readonly string key;
		private readonly string[] models;
		private readonly string type;
		private readonly string category;
		private readonly string compLogic;
		private readonly string codename;
		private readonly string resetVersion;
		private readonly string optional;

		/// <summary>
		/// Internal, so items are created only inside this assembly. The models array reference is
		/// stored as passed, and Models returns that same array.
		/// </summary>
		internal FirmwareItem(
			string key, 
			string[] models, 
			string type, 
			string category,
            string compLogic,
            string codename,
            string resetVersion,
            string optional)
		{
			this.key = key;
			this.models = models;
			this.type = type;
			this.category = category;
			this.compLogic = compLogic;
			this.codename = codename;
			this.resetVersion = resetVersion;
			this.optional = optional;
		}

		public String Key
		{
			get
			{
				return key;
			}
		}

		public String[] Models
		{
			get
			{
				return models;
			}
		}

		public String Type
		{
			get
			{
				return type;
			}
		}

		public String Category
		{
			get
			{
				return category;
			}
		}

		public String CompLogic
		{
			get
			{
				return compLogic;
			}
		}

		public String Codename
		{
			get
			{
				return codename;
			}
		}

		public String ResetVersion
		{
			get
			{
				return resetVersion;
			}
		}

		public String Optional
		{
			get
			{
				return optional;
			}
		}
	}
}
