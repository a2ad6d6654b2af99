namespace NoahSystemCS_SharedLib
{
	// The Noah 4 patient property names, as the mapping file's Destination gives them.
	public enum PropTable
	{
		Phone1, Phone2, Phone3, Phone4, Phone5, Phone6, Phone7, Phone8, Phone9, Phone10,
		BilTo, Ins, InvQry, PtID, AcctClass,
		Addr1, Addr2, Addr3, EMail, City, Date1, Date2,
		FirstName, LastName, Title, State, Zip, MiddleName,
		AccountNo, SSN, DOB, Alt, HomePhone, BusinessPhone, FaxPhone
	}
}
