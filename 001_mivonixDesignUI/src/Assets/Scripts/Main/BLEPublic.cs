/*
 * Little-endian byte helpers for BLE frames: they read unsigned integers, signed 16-bit values and
 * fixed-width UTF-16 strings, and write integers and strings back into fixed-width fields.
 */
using UnityEngine;

public class BLEPublic {

	public BLEPublic () {

	}
    public static int getIntFromByte(byte b) {
        return (b & 0xff);
    }
    /// <summary>
    /// Reads len bytes at index as an unsigned little-endian integer, starting from the highest
    /// byte; bytes 0x34, 0x12 give 0x1234 = 4660.
    /// </summary>
    public int getIntFromData(byte[] data, int index, int len) {
        int resault = 0;
        for (int i = 0; i < len; i++) {
            resault = resault * 256 + getIntFromByte(data[index + len - i - 1]);
        }
        return resault;
    }
    /// <summary>
    /// Signed 16-bit little-endian: bytes 0xFF, 0xFF make 65535, which the short cast turns into
    /// -1.
    /// </summary>
    public short getShortFromData(byte[] data, int index) {
        int res = data[index];
        res += data[index + 1] * 256;
        short sres = (short)res;
        return sres;
    }
    public string getStringFromData(byte[] data, int index, int len) {
        string resault = System.Text.Encoding.Unicode.GetString(data, index, len);

        return resault;
    }

    /// <summary>
    /// Zero and negative values are written as 256^num plus the value, which is two's complement:
    /// -1 with num 2 becomes 65535, stored as 0xFF, 0xFF.
    /// </summary>
    public void setDataFromInt(int it, int num, byte[] bd, int startIndex) {
        if (it > 0) {
            for (int ci = 0; ci < num; ci++) {
                bd[startIndex + ci] = (byte)(it % 256);
                it = it / 256;
            }
        } else {
            double f = Mathf.Pow(256, num);
            double ff = f + it;
            for (int ci = 0; ci < num; ci++) {
                bd[startIndex + ci] = (byte)(ff % 256);
                ff = ff / 256;
            }
        }
    }
    /// <summary>
    /// Copies at most num UTF-16 bytes and zero-fills the rest, so longer strings are cut and a
    /// null string writes all zeros.
    /// </summary>
    public void setDataFromString(string str, int num, byte[] bd, int startIndex) {
        byte[] bs = str == null ? new byte[0] : System.Text.Encoding.Unicode.GetBytes(str);
        string bsLog = "setDataFromString["+str+"]->";
        for (int ci = 0; ci < num; ci++) {
            if (str != null && bs.Length > ci) {
                bd[startIndex + ci] = bs[ci];
                bsLog += string.Format(",{0:x2}", bd[startIndex+ci]);
            } else {
                bd[startIndex + ci] = 0;
            }
        }
        Debug.Log(bsLog);
    }
    /// <summary>
    /// Cuts a decoded fixed-width name at its first NUL; in UTF-8 a zero byte only encodes U+0000,
    /// so the cut falls on a character boundary.
    /// </summary>
    public static string cleanStringLastData(string instr) {
        string resualt = string.Empty;
        byte[] b = System.Text.Encoding.UTF8.GetBytes(instr);
        int datalen = 0;
        for (int i = 0; i < b.Length; i++) {
            if (b[i] == 0) {
                break;
            }
            datalen++;
        }
        resualt = System.Text.Encoding.UTF8.GetString(b, 0, datalen);
 
        return resualt;
    }
}
