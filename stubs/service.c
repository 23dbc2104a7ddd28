/*
 * Stand-in for the native `service` library that CHelper declares through DllImport. Only the entry
 * points that the code calls. Built by `dotnet build` with gcc into libservice.so.
 *
 * Local index (Resources/xuanyuan_android_sd.bytes and _hd.bytes), plain text:
 *   <version> <code index name>
 *   <file name> <32-character hash>        one a line
 * Code index (served by the update server), plain text:
 *   <version>
 *   <32-character name>                    one a line
 * Lines end in "\n" or "\r\n"; blank lines are skipped.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define HASH 32
#define NAME 100 /* Coder hands CodeName a buffer of 100 bytes */

typedef struct
{
	unsigned int crc;
	char hash[HASH];
} Entry;

static Entry *ms_local = 0;
static int ms_local_count = 0;
static char ms_code_name[NAME];

static char *ms_codes = 0;
static int ms_code_count = 0;
static int ms_code_next = 0;
static unsigned int ms_version = 0;

/* The same CRC-32 as Crc.Crc32 of the name's UTF-8 bytes. */
static unsigned int crc32(const char *s)
{
	unsigned int c = 0xFFFFFFFF;
	int k;
	for (; *s; s++)
	{
		c ^= (unsigned char)*s;
		for (k = 0; k < 8; k++)
			c = (c & 1) ? 0xEDB88320 ^ (c >> 1) : c >> 1;
	}
	return ~c;
}

static char *text(const unsigned char *data, int size)
{
	char *s = malloc(size + 1);
	memcpy(s, data, size);
	s[size] = 0;
	return s;
}

/* The first line's version and name; false when they can't be read. */
static int first_line(char *line, unsigned int *version, char *name)
{
	return line && (name ? sscanf(line, "%u %99s", version, name) == 2 : sscanf(line, "%u", version) == 1);
}

static int read_hash(char *line, char *name, char *hash)
{
	char rest[2];
	if (name)
		return sscanf(line, "%255s %32s %1s", name, hash, rest) == 2 && strlen(hash) == HASH;
	return sscanf(line, "%32s %1s", hash, rest) == 1 && strlen(hash) == HASH;
}

int LoadLocal(const unsigned char *data, int size)
{
	char *s = text(data, size), *save = 0, *line;
	char code[NAME], name[256], hash[HASH + 1];
	unsigned int version;
	Entry *list = 0;
	int count = 0, ok = first_line(strtok_r(s, "\r\n", &save), &version, code);
	while (ok && (line = strtok_r(0, "\r\n", &save)) != 0)
	{
		ok = read_hash(line, name, hash);
		if (ok)
		{
			list = realloc(list, (count + 1) * sizeof(Entry));
			list[count].crc = crc32(name);
			memcpy(list[count].hash, hash, HASH);
			count++;
		}
	}
	free(s);
	if (!ok)
	{
		free(list);
		return 0;
	}
	free(ms_local);
	ms_local = list;
	ms_local_count = count;
	strcpy(ms_code_name, code);
	return 1;
}

int FindLocal(unsigned int crc, char *hash)
{
	int i;
	for (i = 0; i < ms_local_count; i++)
	{
		if (ms_local[i].crc == crc)
		{
			memcpy(hash, ms_local[i].hash, HASH);
			return 1;
		}
	}
	return 0;
}

void CodeName(char *buffer)
{
	strcpy(buffer, ms_code_name);
}

/* 0: the file holds the same bytes; -1: the file's version is higher; 1: otherwise. */
int CheckChange(const unsigned char *data, int size, const char *filename)
{
	FILE *f = fopen(filename, "rb");
	char *s, *file = 0;
	long length = 0;
	unsigned int version = 0, file_version = 0;
	int result = 1;
	if (f)
	{
		fseek(f, 0, SEEK_END);
		length = ftell(f);
		fseek(f, 0, SEEK_SET);
		file = malloc(length + 1);
		length = fread(file, 1, length, f);
		file[length] = 0;
		fclose(f);
		s = text(data, size);
		if (length == size && memcmp(file, data, size) == 0)
			result = 0;
		else if (sscanf(file, "%u", &file_version) == 1 && sscanf(s, "%u", &version) == 1 && file_version > version)
			result = -1;
		free(s);
		free(file);
	}
	return result;
}

int LoadCode(const unsigned char *data, int size)
{
	char *s = text(data, size), *save = 0, *line, *codes = 0;
	char hash[HASH + 1];
	unsigned int version;
	int count = 0, ok = first_line(strtok_r(s, "\r\n", &save), &version, 0);
	while (ok && (line = strtok_r(0, "\r\n", &save)) != 0)
	{
		ok = read_hash(line, 0, hash);
		if (ok)
		{
			codes = realloc(codes, (count + 1) * HASH);
			memcpy(codes + count * HASH, hash, HASH);
			count++;
		}
	}
	free(s);
	if (!ok)
	{
		free(codes);
		return 0;
	}
	free(ms_codes);
	ms_codes = codes;
	ms_code_count = count;
	ms_code_next = 0;
	ms_version = version;
	return 1;
}

unsigned int Version(void)
{
	return ms_version;
}

int GetCode(char *hash)
{
	if (ms_code_next >= ms_code_count)
		return 0;
	memcpy(hash, ms_codes + ms_code_next * HASH, HASH);
	ms_code_next++;
	return 1;
}
