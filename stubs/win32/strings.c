/*
 * Stand-in for Windows' string-table calls, LoadLibrary and FreeLibrary (kernel32) and LoadString
 * (user32), which can't be had here. It is built twice, as libkernel32.so and libuser32.so; a
 * handle from one is read by the other. A module is a plain text string table, one string a line:
 * its id, a tab, its text.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef struct {
	int count;
	int *ids;
	char **texts;
	char *data;  /* the file's text, cut into its strings in place */
} MODULE;

/* Reads the string table in file; zero when it can't be read. */
void *LoadLibrary(const char *file) {
	FILE *f = fopen(file, "rb");
	MODULE *module;
	char *line, *tab;
	long size;
	if (f == NULL) {
		return NULL;
	}
	fseek(f, 0, SEEK_END);
	size = ftell(f);
	rewind(f);
	module = calloc(1, sizeof *module);
	module->data = calloc(1, size + 1);
	module->ids = calloc(size + 1, sizeof *module->ids);
	module->texts = calloc(size + 1, sizeof *module->texts);
	size = (long)fread(module->data, 1, size, f);
	fclose(f);
	for (line = strtok(module->data, "\r\n"); line != NULL; line = strtok(NULL, "\r\n")) {
		if ((tab = strchr(line, '\t')) != NULL) {
			*tab = '\0';
			module->ids[module->count] = atoi(line);
			module->texts[module->count++] = tab + 1;
		}
	}
	return module;
}

int FreeLibrary(void *handle) {
	MODULE *module = handle;
	if (module == NULL) {
		return 0;
	}
	free(module->data);
	free(module->ids);
	free(module->texts);
	free(module);
	return 1;
}

/* Points resource at the string with that id inside the module, with no copy, and returns its
   length in bytes; 0 when there is no such id. */
int LoadString(void *handle, int id, const char **resource, int bufferMax) {
	MODULE *module = handle;
	int i;
	for (i = 0; i < module->count; i++) {
		if (module->ids[i] == id) {
			*resource = module->texts[i];
			return (int)strlen(module->texts[i]);
		}
	}
	return 0;
}
