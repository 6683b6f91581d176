/*
 * Declares overridable company-information operations: reading all details, saving a table and
 * fetching the logo as bytes. In this class the reads return null and Update returns false.
 */
namespace MelmeBex.DAL.Base.CompanyInfo
{
	using System;
	
	public class CompanyInformationBase : System.Object {
		
		public virtual System.Data.DataTable GetAll() {
			return default(System.Data.DataTable);
		}
		
		public virtual bool Update(System.Data.DataTable dataTable) {
			return default(bool);
		}
		
		public virtual byte[] GetCompanyLogo() {
			return default(byte[]);
		}
	}
}
