using System;
using System.Reflection;

class RSA
{
	/// <summary>
	/// Base64-decodes a DER public key and walks it with Mono.Security.ASN1 through reflection,
	/// filling modulus and exponent with the raw integer bytes.
	/// </summary>
	public static void SimpleParseASN1(string publicKey, ref byte[] modulus, ref byte[] exponent)
	{
		var publicKeyRawBytes = Convert.FromBase64String(publicKey);

		var asn1Type = Type.GetType("Mono.Security.ASN1");
		ConstructorInfo asn1_constructorInfo = asn1Type.GetConstructor(new[] { typeof(byte[]) });
		PropertyInfo value_propertyInfo = asn1Type.GetProperty("Value");
		PropertyInfo item_propertyInfo = asn1Type.GetProperty("Item");
		object publicKeyAsn1 = asn1_constructorInfo.Invoke(new object[] { publicKeyRawBytes });
		// Item 1 of the outer sequence is the bit string holding the inner key sequence.
		object publicKeyAsn2Obj = item_propertyInfo.GetValue(publicKeyAsn1, new object[] { 1 });
		var publicKeyAsn2Bytes = (byte[])value_propertyInfo.GetValue(publicKeyAsn2Obj, null);
		// The bit string's first byte is the unused-bits count, not key data, so it is dropped
		// before parsing again.
		var publicKeyAsn2BytesMinusLeadByte = new byte[publicKeyAsn2Bytes.Length - 1];
		Array.Copy(publicKeyAsn2Bytes, 1, publicKeyAsn2BytesMinusLeadByte, 0, publicKeyAsn2Bytes.Length - 1);
		var publicKeyAsn3 = asn1_constructorInfo.Invoke(new object[] { publicKeyAsn2BytesMinusLeadByte });
		// Inside the inner sequence, item 0 is the modulus and item 1 the exponent.
		object modulusAsn4 = item_propertyInfo.GetValue(publicKeyAsn3, new object[] { 0 });
		object exponentAsn5 = item_propertyInfo.GetValue(publicKeyAsn3, new object[] { 1 });
		modulus = (byte[])value_propertyInfo.GetValue(modulusAsn4, null);
		exponent = (byte[])value_propertyInfo.GetValue(exponentAsn5, null);
	}
}
