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

static Entry *ms_codes = 0;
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

/* Reads either index: when code is given, the local index with its code index name and a file
 * name before each hash, keyed by the name's CRC-32. False on a line that can't be read. */
static int parse(const unsigned char *data, int size, unsigned int *version, char *code, Entry **list, int *count)
{
	char *s = text(data, size), *save = 0, *line;
	char name[256], hash[HASH + 1], rest[2];
	int ok;
	line = strtok_r(s, "\r\n", &save);
	ok = line && (code ? sscanf(line, "%u %99s", version, code) == 2 : sscanf(line, "%u", version) == 1);
	*list = 0;
	*count = 0;
	while (ok && (line = strtok_r(0, "\r\n", &save)) != 0)
	{
		if (code)
			ok = sscanf(line, "%255s %32s %1s", name, hash, rest) == 2;
		else
			ok = sscanf(line, "%32s %1s", hash, rest) == 1;
		if (ok && strlen(hash) == HASH)
		{
			*list = realloc(*list, (*count + 1) * sizeof(Entry));
			(*list)[*count].crc = code ? crc32(name) : 0;
			memcpy((*list)[*count].hash, hash, HASH);
			(*count)++;
		}
		else
			ok = 0;
	}
	free(s);
	if (!ok)
		free(*list);
	return ok;
}

int LoadLocal(const unsigned char *data, int size)
{
	char code[NAME];
	unsigned int version;
	Entry *list;
	int count;
	if (!parse(data, size, &version, code, &list, &count))
		return 0;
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
	unsigned int version;
	Entry *list;
	int count;
	if (!parse(data, size, &version, 0, &list, &count))
		return 0;
	free(ms_codes);
	ms_codes = list;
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
	memcpy(hash, ms_codes[ms_code_next].hash, HASH);
	ms_code_next++;
	return 1;
}
