/*
 * Stand-in for winmm.dll (the Windows sound device), for running SolvoTra under Mono on Linux.
 * Mono loads it for DllImport("winmm.dll") as libwinmm.so found through LD_LIBRARY_PATH
 * (see stubs/build.sh). It has only the functions WaveNative declares, with their signatures.
 *
 * It plays like a device without making a sound: each buffer given to waveOutWrite is held for
 * its play time at the opened format's byte rate (buffers play one after the other), then marked
 * done (WHDR_DONE) and handed to the callback with MM_WOM_DONE. waveOutReset and waveOutClose end
 * what is playing: pending buffers are returned done at once, unplayed. When the environment
 * variable WINMM_STUB_OUT names a file as the device is opened, each buffer the device plays is
 * appended to it (raw PCM).
 *
 * It has one device, 0 (-1 is the default device, WAVE_MAPPER): opening another number fails with
 * MMSYSERR_BADDEVICEID, as winmm's waveOutOpen does for a device that is not there.
 *
 * The caller's WAVEHDR lives inside a managed object that may move once the call returns, so the
 * device keeps its own copy of the header and marks and returns that copy.
 */
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define MMSYSERR_NOERROR 0
#define MMSYSERR_BADDEVICEID 2
#define MMSYSERR_INVALHANDLE 5
#define MMSYSERR_INVALPARAM 11
#define MM_WOM_DONE 0x3BD
#define WHDR_DONE 0x1
#define WHDR_PREPARED 0x2
#define WHDR_INQUEUE 0x10

typedef struct {
	char *lpData;
	uint32_t dwBufferLength;
	uint32_t dwBytesRecorded;
	intptr_t dwUser;
	uint32_t dwFlags;
	uint32_t dwLoops;
	void *lpNext;
	intptr_t reserved;
} WAVEHDR;

typedef struct {
	uint16_t wFormatTag;
	uint16_t nChannels;
	uint32_t nSamplesPerSec;
	uint32_t nAvgBytesPerSec;
	uint16_t nBlockAlign;
	uint16_t wBitsPerSample;
} WAVEFORMAT;

typedef void (*WaveDelegate)(void *hdrvr, int uMsg, int dwUser, WAVEHDR *wavhdr, int dwParam2);

typedef struct Node {
	WAVEHDR hdr;
	struct Node *next;
} Node;

typedef struct {
	pthread_mutex_t mu;
	pthread_cond_t cv;
	pthread_t thread;
	int started, running; /* a player thread was started / is running */
	Node *head, *tail;
	int closing;
	uint32_t byteRate;
	WaveDelegate callback;
	int instance;
	char *out; /* WINMM_STUB_OUT at open, or NULL */
	struct timespec clock; /* when the last played buffer ends */
} Device;

static double since(const struct timespec *a, const struct timespec *b)
{
	return (double)(b->tv_sec - a->tv_sec) + (b->tv_nsec - a->tv_nsec) / 1e9;
}

static void add(struct timespec *t, double s)
{
	long long ns = t->tv_nsec + (long long)(s * 1e9);
	t->tv_sec += ns / 1000000000LL;
	t->tv_nsec = ns % 1000000000LL;
}

static void done(Device *d, Node *n)
{
	n->hdr.dwFlags = (n->hdr.dwFlags & ~WHDR_INQUEUE) | WHDR_DONE;
	if (d->callback)
		d->callback(d, MM_WOM_DONE, d->instance, &n->hdr, 0);
	free(n);
}

static void append(Device *d, Node *n)
{
	FILE *f;
	if (!d->out || !(f = fopen(d->out, "ab")))
		return;
	fwrite(n->hdr.lpData, 1, n->hdr.dwBufferLength, f);
	fclose(f);
}

/*
 * Plays the queue: the head buffer ends one play time after the previous one (or after now).
 * The thread ends when the queue is empty: a native thread that has called into Mono holds up
 * Mono's exit while it lives, so none is kept idle.
 */
static void *play(void *arg)
{
	Device *d = arg;
	struct timespec now, end;
	pthread_mutex_lock(&d->mu);
	while (!d->closing && d->head) {
		Node *n = d->head;
		clock_gettime(CLOCK_REALTIME, &now);
		if (since(&d->clock, &now) > 0)
			d->clock = now;
		end = d->clock;
		add(&end, (double)n->hdr.dwBufferLength / d->byteRate);
		while (!d->closing && d->head == n && pthread_cond_timedwait(&d->cv, &d->mu, &end) == 0)
			;
		if (d->closing || d->head != n)
			continue; /* ended by reset or close */
		d->head = n->next;
		if (!d->head)
			d->tail = NULL;
		d->clock = end;
		pthread_mutex_unlock(&d->mu);
		append(d, n);
		done(d, n);
		pthread_mutex_lock(&d->mu);
	}
	d->running = 0;
	pthread_mutex_unlock(&d->mu);
	return NULL;
}

int waveOutGetNumDevs(void)
{
	return 1;
}

int waveOutOpen(void **hWaveOut, int uDeviceID, WAVEFORMAT *lpFormat, WaveDelegate dwCallback, int dwInstance, int dwFlags)
{
	Device *d;
	if (!hWaveOut || !lpFormat || !lpFormat->nAvgBytesPerSec)
		return MMSYSERR_INVALPARAM;
	if (uDeviceID < -1 || uDeviceID >= waveOutGetNumDevs())
		return MMSYSERR_BADDEVICEID;
	d = calloc(1, sizeof(Device));
	pthread_mutex_init(&d->mu, NULL);
	pthread_cond_init(&d->cv, NULL);
	d->byteRate = lpFormat->nAvgBytesPerSec;
	d->callback = dwCallback;
	d->instance = dwInstance;
	if (getenv("WINMM_STUB_OUT") && *getenv("WINMM_STUB_OUT"))
		d->out = strdup(getenv("WINMM_STUB_OUT"));
	*hWaveOut = d;
	return MMSYSERR_NOERROR;
}

int waveOutPrepareHeader(void *hWaveOut, WAVEHDR *hdr, int size)
{
	hdr->dwFlags |= WHDR_PREPARED;
	return MMSYSERR_NOERROR;
}

int waveOutUnprepareHeader(void *hWaveOut, WAVEHDR *hdr, int size)
{
	hdr->dwFlags &= ~WHDR_PREPARED;
	return MMSYSERR_NOERROR;
}

int waveOutWrite(void *hWaveOut, WAVEHDR *hdr, int size)
{
	Device *d = hWaveOut;
	Node *n;
	if (!d)
		return MMSYSERR_INVALHANDLE;
	hdr->dwFlags = (hdr->dwFlags & ~WHDR_DONE) | WHDR_INQUEUE;
	n = malloc(sizeof(Node));
	n->hdr = *hdr;
	n->next = NULL;
	pthread_mutex_lock(&d->mu);
	if (d->tail)
		d->tail->next = n;
	else
		d->head = n;
	d->tail = n;
	if (!d->running) {
		if (d->started)
			pthread_join(d->thread, NULL);
		d->started = d->running = 1;
		pthread_create(&d->thread, NULL, play, d);
	}
	pthread_mutex_unlock(&d->mu);
	return MMSYSERR_NOERROR;
}

/* Ends what is playing: every pending buffer is returned done, unplayed. */
int waveOutReset(void *hWaveOut)
{
	Device *d = hWaveOut;
	Node *n;
	if (!d)
		return MMSYSERR_INVALHANDLE;
	pthread_mutex_lock(&d->mu);
	n = d->head;
	d->head = d->tail = NULL;
	pthread_cond_signal(&d->cv);
	pthread_mutex_unlock(&d->mu);
	while (n) {
		Node *next = n->next;
		done(d, n);
		n = next;
	}
	return MMSYSERR_NOERROR;
}

int waveOutClose(void *hWaveOut)
{
	Device *d = hWaveOut;
	if (!d)
		return MMSYSERR_INVALHANDLE;
	pthread_mutex_lock(&d->mu);
	d->closing = 1;
	pthread_cond_signal(&d->cv);
	pthread_mutex_unlock(&d->mu);
	if (d->started)
		pthread_join(d->thread, NULL);
	waveOutReset(d);
	pthread_mutex_destroy(&d->mu);
	pthread_cond_destroy(&d->cv);
	free(d->out);
	free(d);
	return MMSYSERR_NOERROR;
}

int waveOutGetVolume(void *hWaveOut, uint32_t *pdwVolume)
{
	if (!pdwVolume)
		return MMSYSERR_INVALPARAM;
	*pdwVolume = 0xFFFFFFFF;
	return MMSYSERR_NOERROR;
}
