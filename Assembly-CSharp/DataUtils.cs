using UnityEngine;
using System.Collections.Generic;

// Run-length-encoding - a simple 'compression' that encodes uncompressed_count followed by runs: a positive count n then one value repeated n+1 times, or a count n<=0 then 1-n unrepeated values
public class DataUtils : MonoBehaviour {
	/// <summary>
	/// Floor of log2, with 0 and 1 both giving 0. For example, 1000 gives 9 because 512 &lt;= 1000
	/// &lt; 1024.
	/// </summary>
	public static byte LogCode (uint p2) { // integer log2, rounded down
		byte log=0;
		p2>>=1;
		while (p2!=0){
			p2>>=1;
			log+=1;
		}
		return(log);
	}

	/// <summary>
	/// Works on data in place, so the same call with the same key both encrypts and decrypts. The
	/// key must be non-empty, otherwise the modulo on key.Length throws.
	/// </summary>
	public static void rc4(byte[] key, byte[] data) {
		int x = 0;
		int y = 0;
		byte[] bytes = new byte[0x100];
		int i = 0;
		while (i < 0x100) {
			bytes[i] = (byte)i;
			i++;
		}
		// Key schedule: each of the 256 slots is swapped with a position set by the running sum of
		// the table and the key bytes.
		i = 0;
		while (i < 0x100) {
			byte keyByte = key[i % key.Length];
			x = (((x + bytes[i]) + keyByte) % 0x100);
			y = bytes[i];
			bytes[i] = bytes[x];
			bytes[x] = (byte)y;
			i++;
		}
		// The output stage restarts both indices at 0. Each data byte is XORed with one keystream
		// byte picked from the table as it changes.
		i = 0;
		x = 0;
		for (int j = 0; j < data.Length; j++) {
			i = (i + 1) % 0x100;
			x = (x + bytes[i]) % 0x100;
			y = bytes[i];
			bytes[i] = bytes[x];
			bytes[x] = (byte)y;
			byte dataByte = data[j];
			byte cipherByte = (byte)(dataByte ^ bytes[(bytes[i] + bytes[x]) % 0x100]);
			data[j] = cipherByte;
		}
	}

	public static string rc4Encrypt(string key, string s) {
		// Both strings go through UTF8, so rc4Decrypt must use the same key string to get the text
		// back. The Base64 step keeps the result printable.
		byte[] data = System.Text.Encoding.UTF8.GetBytes(s);
		byte[] textKey = System.Text.Encoding.UTF8.GetBytes(key);
		rc4(textKey, data);
		return System.Convert.ToBase64String(data);
	}
	public static string rc4Decrypt(string key, string s) {
		byte[] data = System.Convert.FromBase64String(s);
		byte[] textKey = System.Text.Encoding.UTF8.GetBytes(key);
		rc4 (textKey, data);
		return System.Text.Encoding.UTF8.GetString(data, 0, data.Length);
	}

	/// <summary>RLE compression</summary>
	/// <param name="src">Source of stuff to be compressed</param>
	/// <returns>Encoded data with scheme of src_length + repeat_count + (value_to_repeat),(repitition_count),(next_value)</returns>
	public static List<object> RLEEncode(List<object> src){
		// Capacity 1+2n is the worst case, where every value stands alone and gets its own count
		// and value.
		List<object> encoded=new List<object>(1+src.Count*2);
		encoded.Add(src.Count); // we go off this at the decode to know how long we expect it to be
		if (src.Count>0) {
			// The count format is asymmetric. A positive count n stands for n+1 equal values, and
			// a count n<=0 stands for 1-n distinct values. For example, {66,66,66,11,12} encodes
			// as 5, 2,66, -1,11,12.
			int matches=0; // negative while we are counting unmatched entries (abc), positive while matching (bbb)
			int pos=1;
			for (;pos<src.Count;pos++) {
				if (object.Equals(src[pos],src[pos-1])) {
					// The match starts at pos-1, so the literals flushed here are the -matches
					// entries before it. The +1 in the count offsets the value that now opens the
					// run.
					if (matches<0) { // end of no match
						encoded.Add(matches+1);
						for (;matches<0;matches++) {
							encoded.Add(src[pos+matches-1]);
						}
					}
					matches+=1;
				} else { // they don't match
					if (matches>0) { // end of match
						encoded.Add(matches);
						encoded.Add(src[pos-1]);
						matches=0;
					} else matches-=1;
				}
			}
			// close off: they are either matched or not at the end
			if (matches<=0){
				encoded.Add(matches);
				for (;matches<=0;matches++) {
					encoded.Add(src[pos+matches-1]);
				}
			} else {
				encoded.Add(matches);
				encoded.Add(src[pos-1]);
			}
		}
		encoded.TrimExcess();
		return(encoded);
	}
	/// <summary>Decode a scheme created by RLEEncode</summary>
	/// <param name="encoded">Data encoded by RLEEncode</param>
	/// <param name="maxLen">Maximum decompressed length, or negative for unknown</param>
	/// <returns>Decompressed List of stuff at (length bytes)..(end-length), or null if maxlen exceeded</returns>
	public static List<object> RLEDecode(List<object> encoded,int maxLen){
		// An empty list has no length header and is treated as invalid input. An empty source
		// encodes to just {0} and decodes to an empty list.
		if (encoded.Count==0) return(null);
		int len=System.Convert.ToInt32(encoded[0]);
		if (maxLen>=0 && len>maxLen) return(null);
		// From here the header length is the hard limit, so a stream claiming more than it
		// declared is rejected.
		maxLen=len;
		List<object> dest=new List<object>(maxLen);
		for (int pos=1;pos<encoded.Count;) { // decode scheme
			int repeat=System.Convert.ToInt32(encoded[pos++]);
			if (repeat>0) { // repeated value
				// The >= limit leaves room for the run's extra element, because a count of n
				// writes n+1 values.
				if (dest.Count+repeat>=maxLen) return(null); // overflow
				for (;repeat>=0;repeat-=1) {
					dest.Add(encoded[pos]);
				}
				pos++;
			} else { // count then unrepeated
				if (dest.Count-repeat>=maxLen) return(null); // overflow
				for (;repeat<=0;repeat+=1) {
					dest.Add(encoded[pos++]);
				}
			}
		}
		return(dest);
	}
	
	public static List<object> RLEEncodeInts(int[] src){
		return(RLEEncode(BoxArrayInt(src)));
	}
	
	public static int[] RLEDecodeInts(List<object> encoded,int maxLen){
		return(UnboxArrayInt(RLEDecode(encoded,maxLen)));
	}

	public static List<object> RLEEncodeFloats(float[] src){
		return(RLEEncode(BoxArrayFloat(src)));
	}
	
	public static float[] RLEDecodeFloats(List<object> encoded,int maxLen){
		return(UnboxArrayFloat(RLEDecode(encoded,maxLen)));
	}

	public static List<object> BoxArrayInt(int[] array){
		List<object> outList = new List<object>(array.Length);
		for (int i=0;i<array.Length;i++){
			object element=array[i];
			outList.Add(element);
		}
		return(outList);
	}
	
	public static List<object> BoxArrayFloat(float[] array){
		List<object> outList = new List<object>(array.Length);
		for (int i=0;i<array.Length;i++){
			object element=array[i];
			outList.Add(element);
		}
		return(outList);
	}
	
	public static int[] UnboxArrayInt(List<object> objArray){
		int[] array = new int[objArray.Count];
		for (int i=0;i<array.Length;i++){
			int element=System.Convert.ToInt32(objArray[i]);
			array[i]=element;
		}
		return(array);
	}

	public static float[] UnboxArrayFloat(List<object> objArray){
		float[] array = new float[objArray.Count];
		for (int i=0;i<array.Length;i++){
			float element=System.Convert.ToSingle(objArray[i]);
			array[i]=element;
		}
		return(array);
	}

	// Should be 14 error free test cases
	public static bool TestRLE(int[] testSrc,int caseNum) {
		return(TestRLE_(BoxArrayInt(testSrc),caseNum));
	}
	public static bool TestRLEFloat(float[] testSrc,int caseNum) {
		return(TestRLE_(BoxArrayFloat(testSrc),caseNum));
	}
	
	public static bool TestRLE_(List<object>test,int caseNum) {
		List<object>compressed=RLEEncode(test);
		List<object>decompressed=RLEDecode(compressed,test.Count);
		// The length mismatch is only logged. The loop below still compares up to the decoded
		// length.
		if (decompressed.Count!=test.Count) Debug.Log("Failed: case "+caseNum+", len == "+test.Count+", decoded == "+decompressed.Count);
		for (int pos=0;pos<decompressed.Count;pos++) {
			if (!object.Equals(test[pos],decompressed[pos])) {
				Debug.Log("Failed: case "+caseNum+", src item "+pos+" is "+test[pos]+" but decoded is "+decompressed[pos]);
				return(false);
			}
		}
		return(true);
	}
	
	// Run 14 int and 8 float test cases
	public static void RunRLETests(){
		TestRLE(new int[]{},1);
		TestRLE(new int[]{23},2);
		TestRLE(new int[]{7,8},3);
		TestRLE(new int[]{13,13},4);
		TestRLE(new int[]{100,101,102},5);
		TestRLE(new int[]{100,102,102},6);
		TestRLE(new int[]{101,101,102},7);
		TestRLE(new int[]{66,66,66},8);
		TestRLE(new int[]{66,66,66,11,12},9);
		TestRLE(new int[]{66,66,66,11,11},10);
		TestRLE(new int[]{66,66,66,11,11},11);
		TestRLE(new int[]{11,11,22,22,33,33},12);
		TestRLE(new int[]{11,11,22,22,33,33,44},13);
		TestRLE(new int[]{11,11,11,11},14);
		
		TestRLEFloat(new float[]{},101);
		TestRLEFloat(new float[]{23},102);
		TestRLEFloat(new float[]{7.5f,8.3f},103);
		TestRLEFloat(new float[]{13.3f,13.3f},104);
		TestRLEFloat(new float[]{100.9f,101.9f,102.9f},105);
		TestRLEFloat(new float[]{100.5f,102.77f,102.77f},106);
		TestRLEFloat(new float[]{101.666f,101.666f,102.666f},107);
		TestRLEFloat(new float[]{66,66,66},108);
		Debug.Log("RLE test done");
	}

	/// <summary>
	/// The self-tests run as soon as this component starts in a scene.
	/// </summary>
	public virtual void Start() {
		RunRLETests();
	}
}
