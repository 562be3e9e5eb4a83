/* Stand-in for the native host: starts the .NET runtime, loads ascom_clr_cs.dll from this program's
   folder, calls ascom_clr_cs.Init.InitModule, then runs one callback a line from standard input: its
   name as clr_cp.cs names it, then its input arguments. It calls the pointer that the bridge
   registered in ascom_clr_cp.dll with native types and prints one line: the name, the return value
   and every out value (GetImage: the pixels, rows split by '|'). */
#include <dlfcn.h>
#include <limits.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>
#include <nethost.h>
#include <hostfxr.h>
#include <coreclr_delegates.h>

extern void *CameraCallbacks[25], *DomeCallbacks[8], *FocuserCallbacks[9], *TeleCallbacks[11];

/* A signature is the return type (v none, b 4-byte bool, h ushort), then each argument in order:
   i int, u unsigned, d double, s writable string, and the outs I int, U unsigned, D double,
   S string (char **, filled with a malloc'd copy), L 64-bit; P is GetImage's width and height. */
static const struct { const char *name; void **slot; const char *sig; } commands[] = {
	{"ChooseCamera", CameraCallbacks + 0, "vS"}, {"CreateCameraDriver", CameraCallbacks + 1, "bsI"},
	{"DeleteCameraDriver", CameraCallbacks + 2, "vi"}, {"GetValue", CameraCallbacks + 3, "biiD"},
	{"GetStringParameter", CameraCallbacks + 4, "biiS"}, {"GetIntegerParameter", CameraCallbacks + 5, "biiI"},
	{"GetBooleanParameter", CameraCallbacks + 6, "biiI"}, {"SetGain", CameraCallbacks + 7, "bii"},
	{"SetBinning", CameraCallbacks + 8, "biii"}, {"StartImageExposure", CameraCallbacks + 9, "bidiiiii"},
	{"ImageReady", CameraCallbacks + 10, "biI"}, {"GetImage", CameraCallbacks + 11, "biP"},
	{"AbortExposure", CameraCallbacks + 12, "bii"}, {"SetTemperature", CameraCallbacks + 13, "bid"},
	{"EnumerateReadModes", CameraCallbacks + 14, "biiS"}, {"SetReadMode", CameraCallbacks + 15, "bii"},
	{"DoSetupDialog", CameraCallbacks + 16, "bi"}, {"MoveTelescope", CameraCallbacks + 17, "biii"},
	{"ChooseFilterWheel", CameraCallbacks + 18, "vS"}, {"CreateFilterWheelDriver", CameraCallbacks + 19, "bsI"},
	{"DeleteFilterWheelDriver", CameraCallbacks + 20, "vi"}, {"SetFilterWheelPosition", CameraCallbacks + 21, "vii"},
	{"GetSetFilterWheelPosition", CameraCallbacks + 22, "biI"}, {"GetFilterWheelCount", CameraCallbacks + 23, "viI"},
	{"EnumFilterNames", CameraCallbacks + 24, "biiSUI"},
	{"ChoseDome", DomeCallbacks + 0, "vS"}, {"CreateDomeDrive", DomeCallbacks + 1, "bs"},
	{"DeleteDomeDriver", DomeCallbacks + 2, "v"}, {"DomeGetValue", DomeCallbacks + 3, "biD"},
	{"DomeGetStringParameter", DomeCallbacks + 4, "biS"}, {"DomeGetIntegerParameter", DomeCallbacks + 5, "biI"},
	{"DomeGetBooleanParameter", DomeCallbacks + 6, "biI"}, {"DomeCommand", DomeCallbacks + 7, "vid"},
	{"ChoseFocuser", FocuserCallbacks + 0, "vS"}, {"CreateFocuserDrive", FocuserCallbacks + 1, "bs"},
	{"DeleteFocuserDriver", FocuserCallbacks + 2, "v"}, {"FocuserGetValue", FocuserCallbacks + 3, "biD"},
	{"FocuserGetStringParameter", FocuserCallbacks + 4, "biS"}, {"FocuserGetIntegerParameter", FocuserCallbacks + 5, "biI"},
	{"FocuserGetBooleanParameter", FocuserCallbacks + 6, "biI"}, {"FocuserMove", FocuserCallbacks + 7, "vi"},
	{"FocuserStop", FocuserCallbacks + 8, "v"},
	{"ChoseTele", TeleCallbacks + 0, "vS"}, {"CreateTeleDriver", TeleCallbacks + 1, "hs"},
	{"DeleteTeleDriver", TeleCallbacks + 2, "v"}, {"CommandCard", TeleCallbacks + 3, "huu"},
	{"CommandReal", TeleCallbacks + 4, "hudd"}, {"EnumerateSpeed", TeleCallbacks + 5, "hiS"},
	{"TeleGetValue", TeleCallbacks + 6, "biD"}, {"TeleGetStringParameter", TeleCallbacks + 7, "biS"},
	{"TeleGetIntegerParameter", TeleCallbacks + 8, "biI"}, {"TeleGetBooleanParameter", TeleCallbacks + 9, "biI"},
	{"TeleGetState", TeleCallbacks + 10, "hDDDDDDLDDDD"},
};
#define COUNT (sizeof commands / sizeof commands[0])

typedef unsigned short ushort;

static int start_bridge(void)
{
	char dir[PATH_MAX], config[PATH_MAX + 64], dll[PATH_MAX + 64], fxr[PATH_MAX];
	size_t size = sizeof fxr;
	ssize_t n = readlink("/proc/self/exe", dir, sizeof dir - 1);
	if (n <= 0)
		return 0;
	dir[n] = 0;
	*strrchr(dir, '/') = 0;
	snprintf(config, sizeof config, "%s/ascom_clr_cs.runtimeconfig.json", dir);
	snprintf(dll, sizeof dll, "%s/ascom_clr_cs.dll", dir);
	if (get_hostfxr_path(fxr, &size, NULL) != 0)
		return 0;
	void *lib = dlopen(fxr, RTLD_LAZY | RTLD_LOCAL);
	if (!lib)
		return 0;
	hostfxr_initialize_for_runtime_config_fn init = (hostfxr_initialize_for_runtime_config_fn)dlsym(lib, "hostfxr_initialize_for_runtime_config");
	hostfxr_get_runtime_delegate_fn get_delegate = (hostfxr_get_runtime_delegate_fn)dlsym(lib, "hostfxr_get_runtime_delegate");
	hostfxr_handle context = NULL;
	load_assembly_and_get_function_pointer_fn load = NULL;
	void (*init_module)(void) = NULL;
	if (!init || !get_delegate || init(config, NULL, &context) != 0
		|| get_delegate(context, hdt_load_assembly_and_get_function_pointer, (void **)&load) != 0
		|| load(dll, "ascom_clr_cs.Init, ascom_clr_cs", "InitModule", "System.Action, System.Private.CoreLib", NULL, (void **)&init_module) != 0)
		return 0;
	init_module();
	return 1;
}

/* Calls f as the signature says; the inputs and outs lie in the arrays, in their order of kind. */
static long call(const char *g, void *f, int *i, unsigned *u, double *d, char **s, int *I, unsigned *U, double *D, char **S, long long *L, ushort *P)
{
#define IS(x) (!strcmp(g, x))
	if (IS("vS")) ((void (*)(char **))f)(S);
	else if (IS("bsI")) return ((int (*)(char *, int *))f)(s[0], I);
	else if (IS("vi")) ((void (*)(int))f)(i[0]);
	else if (IS("biiD")) return ((int (*)(int, int, double *))f)(i[0], i[1], D);
	else if (IS("biiS")) return ((int (*)(int, int, char **))f)(i[0], i[1], S);
	else if (IS("biiI")) return ((int (*)(int, int, int *))f)(i[0], i[1], I);
	else if (IS("bii")) return ((int (*)(int, int))f)(i[0], i[1]);
	else if (IS("biii")) return ((int (*)(int, int, int))f)(i[0], i[1], i[2]);
	else if (IS("bidiiiii")) return ((int (*)(int, double, int, int, int, int, int))f)(i[0], d[0], i[1], i[2], i[3], i[4], i[5]);
	else if (IS("biI")) return ((int (*)(int, int *))f)(i[0], I);
	else if (IS("biP")) return ((int (*)(int, int, ushort *))f)(i[0], i[1] * i[2] * 2, P);
	else if (IS("bid")) return ((int (*)(int, double))f)(i[0], d[0]);
	else if (IS("bi")) return ((int (*)(int))f)(i[0]);
	else if (IS("vii")) ((void (*)(int, int))f)(i[0], i[1]);
	else if (IS("viI")) ((void (*)(int, int *))f)(i[0], I);
	else if (IS("biiSUI")) return ((int (*)(int, int, char **, unsigned *, int *))f)(i[0], i[1], S, U, I);
	else if (IS("bs")) return ((int (*)(char *))f)(s[0]);
	else if (IS("v")) ((void (*)(void))f)();
	else if (IS("biD")) return ((int (*)(int, double *))f)(i[0], D);
	else if (IS("biS")) return ((int (*)(int, char **))f)(i[0], S);
	else if (IS("vid")) ((void (*)(int, double))f)(i[0], d[0]);
	else if (IS("hs")) return ((ushort (*)(char *))f)(s[0]);
	else if (IS("huu")) return ((ushort (*)(unsigned, unsigned))f)(u[0], u[1]);
	else if (IS("hudd")) return ((ushort (*)(unsigned, double, double))f)(u[0], d[0], d[1]);
	else if (IS("hiS")) return ((ushort (*)(int, char **))f)(i[0], S);
	else if (IS("hDDDDDDLDDDD")) return ((ushort (*)(double *, double *, double *, double *, double *, double *, long long *, double *, double *, double *, double *))f)(D, D + 1, D + 2, D + 3, D + 4, D + 5, L, D + 6, D + 7, D + 8, D + 9);
	return 0;
#undef IS
}

static void run(const char *name)
{
	size_t c = 0;
	while (c < COUNT && strcmp(commands[c].name, name))
		c++;
	if (c == COUNT) {
		printf("error: no callback %s\n", name);
		return;
	}
	const char *g = commands[c].sig, *k;
	int i[8], I[2] = {0}, ni = 0, nu = 0, nd = 0, ns = 0;
	unsigned u[2], U[1] = {0};
	double d[2], D[10] = {0};
	char text[256], *s[1] = {text}, *S[1] = {NULL}, *word;
	long long L[1] = {0};
	for (k = g + 1; *k; k++) {
		if (!strchr("iudsP", *k))
			continue;
		for (int words = *k == 'P' ? 2 : 1; words > 0; words--) {
			if (!(word = strtok(NULL, " \t\r\n"))) {
				printf("error: %s %s: missing argument\n", name, g + 1);
				return;
			}
			if (*k == 'u') u[nu++] = strtoul(word, NULL, 0);
			else if (*k == 'd') d[nd++] = strtod(word, NULL);
			else if (*k == 's') snprintf(s[ns++], sizeof text, "%s", word);
			else i[ni++] = strtol(word, NULL, 0);
		}
	}
	ushort *P = strchr(g, 'P') ? calloc((size_t)i[1] * i[2] + 1, sizeof *P) : NULL;
	long r = call(g, *commands[c].slot, i, u, d, s, I, U, D, S, L, P);
	printf("%s", name);
	if (*g != 'v')
		printf(" %ld", *g == 'h' ? (long)(ushort)r : (long)(int)r);
	int nI = 0, nD = 0;
	for (k = g + 1; *k; k++) {
		if (*k == 'I') printf(" %d", I[nI++]);
		else if (*k == 'U') printf(" %u", U[0]);
		else if (*k == 'D') printf(" %.10g", D[nD++]);
		else if (*k == 'L') printf(" %lld", L[0]);
		else if (*k == 'S') printf(" \"%s\"", S[0] ? S[0] : "");
	}
	for (int p = 0; P && p < i[1] * i[2]; p++)
		printf("%s %u", p && p % i[1] == 0 ? " |" : "", P[p]);
	printf("\n");
	fflush(stdout);
	free(S[0]);
	free(P);
}

int main(void)
{
	char line[4096], *name;
	if (!start_bridge()) {
		fprintf(stderr, "host: could not start the runtime and ascom_clr_cs.Init.InitModule\n");
		return 1;
	}
	for (size_t c = 0; c < COUNT; c++)
		if (!*commands[c].slot) {
			fprintf(stderr, "host: %s was not registered\n", commands[c].name);
			return 1;
		}
	while (fgets(line, sizeof line, stdin))
		if ((name = strtok(line, " \t\r\n")))
			run(name);
	return 0;
}
