/* Stand-in for the native host: its module ascom_clr_cp.dll, which takes the bridge's callbacks
   through the Register* exports (argument order of clr_cp.cs) and keeps every pointer for the host. */
#include <string.h>

void *CameraCallbacks[25], *DomeCallbacks[8], *FocuserCallbacks[9], *TeleCallbacks[11];

#define KEEP(to, ...) do { void *p[] = { __VA_ARGS__ }; memcpy(to, p, sizeof p); } while (0)

void RegisterCamera(void *c1, void *c2, void *c3, void *c4, void *c5, void *c6, void *c7, void *c7_1,
	void *c8, void *c9, void *c10, void *c11, void *c12, void *c13, void *c14, void *c15, void *c16,
	void *c17, void *w1, void *w2, void *w3, void *w4, void *w5, void *w6, void *w7)
{
	KEEP(CameraCallbacks, c1, c2, c3, c4, c5, c6, c7, c7_1, c8, c9, c10, c11, c12, c13, c14, c15, c16,
		c17, w1, w2, w3, w4, w5, w6, w7);
}

void RegisterDome(void *c1, void *c2, void *c3, void *c4, void *c5, void *c6, void *c7, void *c8)
{
	KEEP(DomeCallbacks, c1, c2, c3, c4, c5, c6, c7, c8);
}

void RegisterFocuser(void *c1, void *c2, void *c3, void *c4, void *c5, void *c6, void *c7, void *c8,
	void *c9)
{
	KEEP(FocuserCallbacks, c1, c2, c3, c4, c5, c6, c7, c8, c9);
}

void RegisterTele(void *c1, void *c2, void *c3, void *c4, void *c5, void *c6, void *c7, void *c8,
	void *c9, void *c10, void *c11)
{
	KEEP(TeleCallbacks, c1, c2, c3, c4, c5, c6, c7, c8, c9, c10, c11);
}

/* Declared by clr_cp.cs; nothing calls it. */
void UpdateTeleState(void) { }
