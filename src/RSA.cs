/*
 * Extracts the modulus and exponent bytes from a Base64 DER public key by reaching Mono's ASN.1
 * parser through reflection.
 */
using System;
using System.Reflection;

class RSA
{
	public static void SimpleParseASN1(string publicKey, ref byte[] modulus, ref byte[] exponent)
	{
		var publicKeyRawBytes = Convert.FromBase64String(publicKey);

		var asn1Type = Type.GetType("Mono.Security.ASN1");
		ConstructorInfo asn1_constructorInfo = asn1Type.GetConstructor(new[] { typeof(byte[]) });
		PropertyInfo value_propertyInfo = asn1Type.GetProperty("Value");
		PropertyInfo item_propertyInfo = asn1Type.GetProperty("Item");
		object outerSequence = asn1_constructorInfo.Invoke(new object[] { publicKeyRawBytes });
		// Item 1 of the outer SEQUENCE is the BIT STRING that holds the key.
		object bitString = item_propertyInfo.GetValue(outerSequence, new object[] { 1 });
		var bitStringBytes = (byte[])value_propertyInfo.GetValue(bitString, null);
		// The first byte of a BIT STRING counts unused bits, so it is dropped before the rest is
		// parsed as the inner key SEQUENCE.
		var keySequenceBytes = new byte[bitStringBytes.Length - 1];
		Array.Copy(bitStringBytes, 1, keySequenceBytes, 0, bitStringBytes.Length - 1);
		var keySequence = asn1_constructorInfo.Invoke(new object[] { keySequenceBytes });
		// In the inner SEQUENCE, item 0 is the modulus and item 1 is the public exponent.
		object modulusItem = item_propertyInfo.GetValue(keySequence, new object[] { 0 });
		object exponentItem = item_propertyInfo.GetValue(keySequence, new object[] { 1 });
		modulus = (byte[])value_propertyInfo.GetValue(modulusItem, null);
		exponent = (byte[])value_propertyInfo.GetValue(exponentItem, null);
	}
}
