/*
 * Stand-in for the Windows print spooler (winspool.drv) and the printer behind it, so that
 * UpdSdk's raw printing and printer status run under Mono. Not the real spooler.
 * Built as libwinspool.drv.so (see Stubs.targets); exports only what those jobs call.
 *
 * A printer is the folder $WINSPOOL_DIR/<name>. <folder>/status holds the printer's Status and
 * Attributes as two integers (no file: 0 0); written documents are appended to <folder>/output.
 * The caller is taken for a user without printer administration rights: OpenPrinterA refuses
 * PRINTER_ACCESS_ADMINISTER (0x4), as the spooler does for such a user.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

typedef struct {
	char folder[4096];
	FILE *output;
} PRINTER;

typedef struct {
	char *pDatatype;
	void *pDevMode;
	unsigned int DesiredAccess;
} PRINTER_DEFAULTSA;

/* PRINTER_INFO_2A: thirteen pointers, then eight DWORDs. */
typedef struct {
	void *pointers[13];
	unsigned int Attributes, Priority, DefaultPriority, StartTime, UntilTime, Status, cJobs, AveragePPM;
} PRINTER_INFO_2A;

int OpenPrinterA(const char *name, PRINTER **handle, PRINTER_DEFAULTSA *defaults)
{
	const char *dir = getenv("WINSPOOL_DIR");
	struct stat st;
	PRINTER *p;
	if (defaults != NULL && (defaults->DesiredAccess & 0x4))
		return 0;
	p = calloc(1, sizeof(PRINTER));
	snprintf(p->folder, sizeof(p->folder), "%s/%s", dir ? dir : ".", name);
	if (stat(p->folder, &st) != 0 || !S_ISDIR(st.st_mode)) {
		free(p);
		return 0;
	}
	*handle = p;
	return 1;
}

int ClosePrinter(PRINTER *p)
{
	if (p->output)
		fclose(p->output);
	free(p);
	return 1;
}

int GetPrinterA(PRINTER *p, int level, PRINTER_INFO_2A *info, int size, int *needed)
{
	char path[4200];
	FILE *f;
	if (level != 2)
		return 0;
	*needed = sizeof(PRINTER_INFO_2A);
	if (info == NULL || size < (int)sizeof(PRINTER_INFO_2A))
		return 0;
	memset(info, 0, sizeof(PRINTER_INFO_2A));
	snprintf(path, sizeof(path), "%s/status", p->folder);
	if ((f = fopen(path, "r")) != NULL) {
		if (fscanf(f, "%i %i", (int *)&info->Status, (int *)&info->Attributes) != 2)
			info->Status = info->Attributes = 0;
		fclose(f);
	}
	return 1;
}

int StartDocPrinterA(PRINTER *p, int level, void *docinfo)
{
	char path[4200];
	snprintf(path, sizeof(path), "%s/output", p->folder);
	p->output = fopen(path, "ab");
	return p->output != NULL;
}

int StartPagePrinter(PRINTER *p)
{
	return p->output != NULL;
}

int WritePrinter(PRINTER *p, const void *bytes, int count, int *written)
{
	*written = p->output ? (int)fwrite(bytes, 1, count, p->output) : 0;
	return p->output != NULL && *written == count;
}

int EndPagePrinter(PRINTER *p)
{
	return p->output != NULL;
}

int EndDocPrinter(PRINTER *p)
{
	int ok = p->output != NULL && fclose(p->output) == 0;
	p->output = NULL;
	return ok;
}
