/*
 * Stand-in for the ERP's native API, a4wapi.dll, which is part of a host program and can't be had
 * here. It holds only the functions that InstallCheck calls, and keeps its records in plain text
 * files, one record a line, fields separated by tabs in the order of the record's struct, sorted by
 * key:
 *   orgs      (working folder) ID, description, type, system org ID, driver ID, database location,
 *             security level, sign-on ID, sign-on password (hex), security enabled, status
 *   users     (working folder) ID, name, account type, account status, language
 *   sitecnfg  (shared data folder given to sitecnfgOpen) org ID, client ID, client name, opt-in,
 *             dealer, consultant, contact
 * An org's database is the folder named by its ID beside the record files.
 * The results are the codes of Ecodes in Ecodes.cs.
 */
#include <dirent.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

enum { SUCCESS = 0, OPEN = 1, WRITE = 5, END_OF_FILE = 6, BAD_HANDLE = 13, BUFFER_SIZE = 32,
       NO_HANDLES = 34, DUPLICATE_KEY = 50, NOT_FOUND = 51 };

/* A field of a packed record: 's' text padded with spaces, 'z' text padded with NULs,
   'w' 16-bit number, 'x' bytes written as hex. */
typedef struct { int offset, length; char kind; } FIELD;
typedef struct { const char *file; int size, keyOffset, keyLength, nfields; const FIELD *fields; } TABLE;

static const FIELD orgFields[] = { {2, 6, 's'}, {8, 60, 's'}, {68, 2, 'w'}, {70, 6, 's'}, {76, 2, 'w'},
	{78, 260, 'z'}, {338, 2, 'w'}, {340, 128, 's'}, {468, 64, 'x'}, {532, 2, 'w'}, {534, 2, 'w'} };
static const FIELD userFields[] = { {2, 8, 's'}, {10, 60, 's'}, {78, 2, 'w'}, {80, 2, 'w'}, {82, 3, 's'} };
static const FIELD siteFields[] = { {0, 6, 's'}, {6, 60, 's'}, {66, 60, 's'}, {126, 2, 'w'},
	{140, 35, 's'}, {175, 35, 's'}, {210, 35, 's'} };

static const TABLE orgTable = { "orgs", 536, 2, 6, 11, orgFields };
static const TABLE userTable = { "users", 85, 2, 8, 5, userFields };
static const TABLE siteTable = { "sitecnfg", 256, 0, 6, 7, siteFields };

#define MAX_RECORDS 1024
#define MAX_RECORD 536
static char records[MAX_RECORDS][MAX_RECORD];
static int recordCount;
static const TABLE *sortTable;

static int compareRecords(const void *a, const void *b) {
	return memcmp((const char *)a + sortTable->keyOffset, (const char *)b + sortTable->keyOffset, sortTable->keyLength);
}

/* Reads the table's file in the folder dir into records, sorted by key. */
static int load(const TABLE *t, const char *dir) {
	char path[4096], line[4096];
	FILE *f;
	snprintf(path, sizeof path, "%s/%s", dir, t->file);
	if ((f = fopen(path, "r")) == NULL) {
		return OPEN;
	}
	for (recordCount = 0; recordCount < MAX_RECORDS && fgets(line, sizeof line, f); recordCount++) {
		char *rec = records[recordCount], *field = line, *next;
		int i, j;
		memset(rec, 0, MAX_RECORD);
		if (t->keyOffset) {
			*(uint16_t *)rec = (uint16_t)t->size;
		}
		line[strcspn(line, "\r\n")] = '\0';
		for (i = 0; i < t->nfields; i++) {
			const FIELD *fd = &t->fields[i];
			char *out = rec + fd->offset;
			next = strchr(field, '\t');
			if (next) {
				*next = '\0';
			}
			if (fd->kind == 'w') {
				*(uint16_t *)out = (uint16_t)atoi(field);
			} else if (fd->kind == 'x') {
				for (j = 0; j < fd->length && sscanf(field + 2 * j, "%2hhx", (unsigned char *)&out[j]) == 1; j++) {}
			} else {
				memset(out, fd->kind == 's' ? ' ' : '\0', fd->length);
				memcpy(out, field, strnlen(field, fd->length));
			}
			field = next ? next + 1 : field + strlen(field);
		}
	}
	fclose(f);
	sortTable = t;
	qsort(records, recordCount, MAX_RECORD, compareRecords);
	return SUCCESS;
}

static int save(const TABLE *t, const char *dir) {
	char path[4096];
	FILE *f;
	int r, i, j;
	snprintf(path, sizeof path, "%s/%s", dir, t->file);
	if ((f = fopen(path, "w")) == NULL) {
		return WRITE;
	}
	for (r = 0; r < recordCount; r++) {
		for (i = 0; i < t->nfields; i++) {
			const FIELD *fd = &t->fields[i];
			const unsigned char *in = (const unsigned char *)records[r] + fd->offset;
			int length = fd->length;
			if (i > 0) {
				fputc('\t', f);
			}
			if (fd->kind == 'w') {
				fprintf(f, "%u", *(const uint16_t *)in);
			} else if (fd->kind == 'x') {
				for (j = 0; j < length; j++) {
					fprintf(f, "%02x", in[j]);
				}
			} else {
				while (length > 0 && (in[length - 1] == ' ' || in[length - 1] == '\0')) {
					length--;
				}
				fprintf(f, "%.*s", (int)strnlen((const char *)in, length), in);
			}
		}
		fputc('\n', f);
	}
	return fclose(f) == 0 ? SUCCESS : WRITE;
}

/* The index of the record whose key is the buffer's, or -1. */
static int findKey(const TABLE *t, const char *buffer) {
	int r;
	for (r = 0; r < recordCount; r++) {
		if (memcmp(records[r] + t->keyOffset, buffer + t->keyOffset, t->keyLength) == 0) {
			return r;
		}
	}
	return -1;
}

enum { GET, GET_GE, GET_NEXT, GET_LE, GET_PREV, INSERT, UPDATE, DELETE };

/* Runs one record operation on the table's file in dir with the caller's buffer. */
static int operate(const TABLE *t, const char *dir, char *buffer, int op) {
	int err = load(t, dir), r, c;
	if (err) {
		return err;
	}
	r = findKey(t, buffer);
	switch (op) {
	case GET:
		if (r < 0) {
			return NOT_FOUND;
		}
		break;
	case GET_GE:
	case GET_NEXT:
		for (r = 0; r < recordCount; r++) {
			c = memcmp(records[r] + t->keyOffset, buffer + t->keyOffset, t->keyLength);
			if (c > 0 || (c == 0 && op == GET_GE)) {
				break;
			}
		}
		if (r == recordCount) {
			return END_OF_FILE;
		}
		break;
	case GET_LE:
	case GET_PREV:
		for (r = recordCount - 1; r >= 0; r--) {
			c = memcmp(records[r] + t->keyOffset, buffer + t->keyOffset, t->keyLength);
			if (c < 0 || (c == 0 && op == GET_LE)) {
				break;
			}
		}
		if (r < 0) {
			return END_OF_FILE;
		}
		break;
	case INSERT:
		if (r >= 0) {
			return DUPLICATE_KEY;
		}
		if (recordCount == MAX_RECORDS) {
			return WRITE;
		}
		memcpy(records[recordCount++], buffer, t->size);
		qsort(records, recordCount, MAX_RECORD, compareRecords);
		return save(t, dir);
	case UPDATE:
		if (r < 0) {
			return NOT_FOUND;
		}
		memcpy(records[r], buffer, t->size);
		return save(t, dir);
	case DELETE:
		if (r < 0) {
			return NOT_FOUND;
		}
		memmove(records[r], records[r + 1], (size_t)(recordCount - r - 1) * MAX_RECORD);
		recordCount--;
		return save(t, dir);
	}
	memcpy(buffer, records[r], t->size);
	return SUCCESS;
}

/* Open handles and links: slot h - 1 holds what handle h needs, the shared data folder of a site
   configuration or the org ID of a database link; NULL when h is not open. */
#define MAX_HANDLES 64
static char *handles[MAX_HANDLES];

static int openHandle(const char *value) {
	int h;
	for (h = 0; h < MAX_HANDLES; h++) {
		if (handles[h] == NULL) {
			handles[h] = strdup(value);
			return h + 1;
		}
	}
	return 0;
}

static const char *handleValue(intptr_t h) {
	return h > 0 && h <= MAX_HANDLES ? handles[h - 1] : NULL;
}

static int closeHandle(intptr_t h) {
	if (handleValue(h) == NULL) {
		return BAD_HANDLE;
	}
	free(handles[h - 1]);
	handles[h - 1] = NULL;
	return SUCCESS;
}

/* Opens a handle on the table's file in the working folder. */
static int openStore(const TABLE *t, intptr_t *handle) {
	FILE *f = fopen(t->file, "r");
	if (f == NULL) {
		return OPEN;
	}
	fclose(f);
	*handle = openHandle(".");
	return *handle ? SUCCESS : NO_HANDLES;
}

/* One record call on an open org or user handle; the record starts with its size. */
static int call(const TABLE *t, intptr_t handle, void *buffer, int op) {
	if (handleValue(handle) == NULL) {
		return BAD_HANDLE;
	}
	if (*(uint16_t *)buffer != t->size) {
		return BUFFER_SIZE;
	}
	return operate(t, ".", buffer, op);
}

int orgOpen(int reserved, void **handle) {
	intptr_t h = 0;
	int err = openStore(&orgTable, &h);
	*handle = (void *)h;
	return err;
}
int orgClose(void *handle) { return closeHandle((intptr_t)handle); }
int orgGet(void *handle, void *org) { return call(&orgTable, (intptr_t)handle, org, GET); }
int orgGetGE(void *handle, void *org) { return call(&orgTable, (intptr_t)handle, org, GET_GE); }
int orgGetNext(void *handle, void *org) { return call(&orgTable, (intptr_t)handle, org, GET_NEXT); }
int orgInsert(void *handle, void *org) { return call(&orgTable, (intptr_t)handle, org, INSERT); }
int orgUpdate(void *handle, void *org) { return call(&orgTable, (intptr_t)handle, org, UPDATE); }
int orgDelete(void *handle, void *org) { return call(&orgTable, (intptr_t)handle, org, DELETE); }

int usrOpen(int reserved, unsigned int *handle) {
	intptr_t h = 0;
	int err = openStore(&userTable, &h);
	*handle = (unsigned int)h;
	return err;
}
int usrClose(unsigned int handle) { return closeHandle(handle); }
int usrGet(unsigned int handle, void *user) { return call(&userTable, handle, user, GET); }
int usrGetGE(unsigned int handle, void *user) { return call(&userTable, handle, user, GET_GE); }
int usrGetLE(unsigned int handle, void *user) { return call(&userTable, handle, user, GET_LE); }
int usrGetNext(unsigned int handle, void *user) { return call(&userTable, handle, user, GET_NEXT); }
int usrGetPrev(unsigned int handle, void *user) { return call(&userTable, handle, user, GET_PREV); }
int usrInsert(unsigned int handle, void *user) { return call(&userTable, handle, user, INSERT); }
int usrUpdate(unsigned int handle, void *user) { return call(&userTable, handle, user, UPDATE); }
int usrDelete(unsigned int handle, void *user) { return call(&userTable, handle, user, DELETE); }

int sitecnfgOpen(int *handle, const char *sharedDataDirectory) {
	char path[4096];
	FILE *f;
	snprintf(path, sizeof path, "%s/%s", sharedDataDirectory, siteTable.file);
	if ((f = fopen(path, "r")) == NULL) {
		return OPEN;
	}
	fclose(f);
	*handle = openHandle(sharedDataDirectory);
	return *handle ? SUCCESS : NO_HANDLES;
}
int sitecnfgClose(int handle) { return closeHandle(handle); }
int sitecnfgGet(int handle, void *rec, int recsize) {
	const char *dir = handleValue(handle);
	if (dir == NULL) {
		return BAD_HANDLE;
	}
	if (recsize != siteTable.size) {
		return BUFFER_SIZE;
	}
	return operate(&siteTable, dir, rec, GET);
}

/* DBLink: wSizeDBLink at 0, sUserID (8) at 2, sOrgID (6) at 479; 498 bytes in all. */
unsigned short dbLink(void *link, unsigned short *linkNo) {
	char *l = link, orgID[7];
	char org[MAX_RECORD] = { 0 }, user[MAX_RECORD] = { 0 };
	int err, n;
	if (*(uint16_t *)l != 498) {
		return BUFFER_SIZE;
	}
	memcpy(org + orgTable.keyOffset, l + 479, 6);
	memcpy(user + userTable.keyOffset, l + 2, 8);
	if ((err = operate(&orgTable, ".", org, GET)) || (err = operate(&userTable, ".", user, GET))) {
		return (unsigned short)err;
	}
	memcpy(orgID, l + 479, 6);
	for (n = 6; n > 0 && orgID[n - 1] == ' '; n--) {}
	orgID[n] = '\0';
	*linkNo = (unsigned short)openHandle(orgID);
	return *linkNo ? SUCCESS : NO_HANDLES;
}

unsigned short dbUnLink(unsigned short linkNo) { return (unsigned short)closeHandle(linkNo); }

/* Deletes every file in the linked org's database folder. */
unsigned short dbEmptyDB(unsigned short linkNo) {
	const char *orgID = handleValue(linkNo);
	char path[4096];
	struct dirent *entry;
	DIR *dir;
	if (orgID == NULL) {
		return BAD_HANDLE;
	}
	if ((dir = opendir(orgID)) == NULL) {
		return OPEN;
	}
	while ((entry = readdir(dir)) != NULL) {
		snprintf(path, sizeof path, "%s/%s", orgID, entry->d_name);
		unlink(path); /* fails, as it should, on "." and ".." */
	}
	closedir(dir);
	return SUCCESS;
}
