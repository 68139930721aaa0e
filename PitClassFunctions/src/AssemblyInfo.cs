using System;

	[AttributeUsage(AttributeTargets.Assembly)]
	public class CompanyNameDirectoryAttribute : Attribute
	{
		private string _companyNameDirectory;
		public CompanyNameDirectoryAttribute(string companyNameDirectory)
		{
		_companyNameDirectory = companyNameDirectory;
		}
		public string CompanyNameDirectory
		{
		get { return _companyNameDirectory; }
		}
	}
	/// <remarks>
	/// Base directory name on the hard drive
	/// </remarks>
	[AttributeUsage(AttributeTargets.Assembly)]
	public class ProductNameDirectoryAttribute : Attribute
	{
		private string _productNameDirectory;
		public ProductNameDirectoryAttribute(string productNameDirectory)
		{
			_productNameDirectory = productNameDirectory;
		}
		public string ProductNameDirectory
		{
			get { return _productNameDirectory; }
		}
	}
