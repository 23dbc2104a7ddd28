using System.Text;

/// <summary>
/// CRC-32 (reflected, polynomial 0xEDB88320) of a string's UTF-8 bytes, the key of the local index.
/// </summary>
public class Crc
{
	private static uint[] ms_table = CreateTable();

	private static uint[] CreateTable()
	{
		uint[] table = new uint[256];
		for(uint i = 0; i < 256; i++)
		{
			uint c = i;
			for(int k = 0; k < 8; k++)
			{
				c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
			}
			table[i] = c;
		}
		return table;
	}

	public static uint Crc32(string text)
	{
		uint crc = 0xFFFFFFFF;
		foreach(byte b in Encoding.UTF8.GetBytes(text))
		{
			crc = ms_table[(crc ^ b) & 0xFF] ^ (crc >> 8);
		}
		return ~crc;
	}
}
