/* Stand-in for the two profile calls of Windows' kernel32, which these machines lack: an INI file
   of "[section]" lines and "key=value" lines, read and written as Player calls them. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

/* Reads the whole file; NULL where there is none. */
static char *read_all(const char *file) {
	FILE *f = fopen(file, "rb");
	if (!f) return NULL;
	fseek(f, 0, SEEK_END);
	long n = ftell(f);
	rewind(f);
	char *s = calloc(n + 1, 1);
	fread(s, 1, n, f);
	fclose(f);
	return s;
}

/* Finds the line "key=value" in the section: its start, and the end of the section in *end. */
static char *find(char *s, const char *section, const char *key, char **end) {
	char *line = s, *found = NULL;
	int in = 0;
	*end = NULL;
	for (; *line; line = strchr(line, '\n') ? strchr(line, '\n') + 1 : line + strlen(line)) {
		if (*line == '[') {
			if (in) { *end = line; return found; }
			size_t n = strlen(section);
			in = strncmp(line + 1, section, n) == 0 && line[n + 1] == ']';
		} else if (in && !found && strncmp(line, key, strlen(key)) == 0 && line[strlen(key)] == '=') {
			found = line;
		}
	}
	if (in) *end = line;
	return found;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def, char *ret, int size, const char *file) {
	char *s = read_all(file), *end, *line = s ? find(s, section, key, &end) : NULL;
	const char *value = def;
	if (line) {
		value = line + strlen(key) + 1;
		line[strcspn(line, "\r\n")] = 0;
	}
	snprintf(ret, size, "%s", value);
	free(s);
	return (int)strlen(ret);
}

int WritePrivateProfileString(const char *section, const char *key, const char *value, const char *file) {
	char *s = read_all(file), *end;
	if (!s) s = calloc(1, 1);
	char *line = find(s, section, key, &end);
	FILE *f = fopen(file, "wb");
	if (!f) { free(s); return 0; }
	if (line) {
		/* Replaces the key's line. */
		fwrite(s, 1, line - s, f);
		fprintf(f, "%s=%s", key, value);
		fputs(line + strcspn(line, "\r\n"), f);
	} else if (end) {
		/* Adds the key at the end of its section. */
		fwrite(s, 1, end - s, f);
		if (end > s && end[-1] != '\n') fputs("\n", f);
		fprintf(f, "%s=%s\n", key, value);
		fputs(end, f);
	} else {
		/* Adds the section at the end of the file. */
		fputs(s, f);
		if (*s && s[strlen(s) - 1] != '\n') fputs("\n", f);
		fprintf(f, "[%s]\n%s=%s\n", section, key, value);
	}
	fclose(f);
	free(s);
	return 1;
}
