using PelteLin.NET;
using System.Collections;

namespace LpWeb
{
	/// <summary>
	/// An instcode record whose values are read and written through named fields of the base
	/// object.
	/// </summary>
	public class Instcode : PelteLinObject
	{
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		public Instcode() : base()
		{
			InitBlock();
		}

		private void InitBlock() 
		{
		}

		/// <summary>
		/// checks, if the code of this leafentry is in an ArrayList
		/// </summary>
		/// <param name="alCheckInstCodeTypes">ArrayList containing the codes to compare to
		/// </param>
		/// <returns>true if code is found in list, false otherwise</returns>
		public bool isCodeInArrayList(ArrayList alCheckInstCodeTypes)
		{
			bool b_retValue = false;
			// An empty list gives false. Each element must be a boxed int, or the cast throws
			// InvalidCastException.
			for(int i=0; i<alCheckInstCodeTypes.Count; i++)
			{
				if( this.getFieldByName("Code").AsInteger == (int)alCheckInstCodeTypes[i] )
				{
					b_retValue = true;
					break;
				}
			}
			return b_retValue;
		}

		/// <summary>
		/// returns true if this leaf is a local instcode
		/// </summary>
		/// <returns>true if this leaf is a local instcode</returns>
		public bool isLocal()
		{
			// Whether the record is local depends only on its "Code" field.
			return LPUtils.isInstcodeTypeLocal( this.getFieldByName("Code").AsInteger );
		}

		/// <summary>
		/// Assigns values from another instcode to this one
		/// </summary>
		/// <param name="icSrc">
		/// Source of assignment
		/// </param>
		public void assign( PelteLinObject icSrc)
		{
			// Copies the ID and all seven other fields, so both objects must have every one of
			// these field names.
			this.getFieldByName("idInstcode").AsInteger = icSrc.getFieldByName("idInstcode").AsInteger;
			this.getFieldByName("idxWASRequest").AsInteger = icSrc.getFieldByName("idxWASRequest").AsInteger;
			this.getFieldByName("Code").AsInteger = icSrc.getFieldByName("Code").AsInteger;
			this.getFieldByName("Instcode").AsString = icSrc.getFieldByName("Instcode").AsString;
			this.getFieldByName("Created").AsDate = icSrc.getFieldByName("Created").AsDate;
			this.getFieldByName("CreatedBy").AsString = icSrc.getFieldByName("CreatedBy").AsString;
			this.getFieldByName("Modified").AsDate = icSrc.getFieldByName("Modified").AsDate;
			this.getFieldByName("ModifiedBy").AsString = icSrc.getFieldByName("ModifiedBy").AsString;
		}
	}
}
