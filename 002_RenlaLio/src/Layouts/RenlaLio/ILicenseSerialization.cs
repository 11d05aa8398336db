namespace RenlaLio.Layouts.RenlaLio {
	/// <summary>
	/// Lowercase member names are kept as they stand. The data must round-trip through serialize
	/// and deserialize.
	/// </summary>
	public interface ILicenseSerialization {
		bool IsJavaLicense{ get; }

		// Summary:
		//     Deserializes the LicenseSerialization
		void deserialize(byte[] data);
		//
		// Summary:
		//     Returns true if the specified object is equal to the
		//     current object; otherwise, false.
		//
		// Parameters:
		//   back:
		//     The object to compare with the current object.
		//
		// Returns:
		//     true if the specified object is equal to the current object;
		//     otherwise, false.
        bool equals(ILicenseSerialization back);
		//
		// Summary:
		//     Prints the LicenseSerialization, makes it human readable
		void print();
		//
		// Summary:
		//     Serializes the LicenseSerialization
		byte[] serialize();
	}
}
