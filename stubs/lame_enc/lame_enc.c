/*
 * Stand-in for lame_enc.dll (the LAME MP3 encoder DLL), for running SolvoTra under Mono on Linux.
 * Mono loads it for DllImport("lame_enc.dll") as liblame_enc.so found through LD_LIBRARY_PATH
 * (see stubs/build.sh). It exports only the four calls Lame_encDll declares, with their
 * signatures, and hands each on to Debian's libmp3lame (libmp3lame-dev):
 *   beInitStream   -> lame_init, lame_set_*, lame_init_params
 *   beEncodeChunk  -> lame_encode_buffer_interleaved (lame_encode_buffer for mono)
 *   beDeinitStream -> lame_encode_flush
 *   beCloseStream  -> lame_close
 * BE_CONFIG keeps lame_enc's own layout (331 bytes, packed to 1 byte) in the BE_CONFIG_LAME form,
 * the one the caller sends. Sample rate, resample rate, mode, bitrate and the private, CRC,
 * copyright, original and VBR-header flags are handed on; the VBR, preset and quality fields are
 * not (the caller encodes CBR). A stream handle is a DWORD, so it indexes a table of encoders.
 */
#include <lame/lame.h>
#include <pthread.h>
#include <stdint.h>

#define BE_CONFIG_LAME 256
#define BE_ERR_SUCCESSFUL 0
#define BE_ERR_INVALID_FORMAT 1
#define BE_ERR_INVALID_FORMAT_PARAMETERS 2
#define BE_ERR_NO_MORE_HANDLES 3
#define BE_ERR_INVALID_HANDLE 4
#define BE_MP3_MODE_MONO 3

#pragma pack(push, 1)
typedef struct {
	uint32_t dwConfig;
	union {
		struct {
			uint32_t dwStructVersion, dwStructSize;
			uint32_t dwSampleRate, dwReSampleRate;
			int32_t nMode;
			uint32_t dwBitrate, dwMaxBitrate;
			int32_t nPreset;
			uint32_t dwMpegVersion, dwPsyModel, dwEmphasis;
			int32_t bPrivate, bCRC, bCopyright, bOriginal;
			int32_t bWriteVBRHeader, bEnableVBR, nVBRQuality;
			uint32_t dwVbrAbr_bps;
			int32_t nVbrMethod, bNoRes, bStrictIso;
			uint16_t nQuality;
			uint8_t btReserved[255 - 4 * sizeof(uint32_t) - sizeof(uint16_t)];
		} LHV1;
	} format;
} BE_CONFIG;
#pragma pack(pop)

typedef char BE_CONFIG_is_331_bytes[sizeof(BE_CONFIG) == 331 ? 1 : -1];

#define MAX_STREAMS 64
static lame_global_flags *streams[MAX_STREAMS];
static pthread_mutex_t streams_mu = PTHREAD_MUTEX_INITIALIZER;

static lame_global_flags *stream(uint32_t h)
{
	return h >= 1 && h <= MAX_STREAMS ? streams[h - 1] : NULL;
}

uint32_t beInitStream(BE_CONFIG *cfg, uint32_t *dwSamples, uint32_t *dwBufferSize, uint32_t *phbeStream)
{
	lame_global_flags *gf;
	uint32_t h;
	int mode;
	if (cfg->dwConfig != BE_CONFIG_LAME)
		return BE_ERR_INVALID_FORMAT;
	if (!(gf = lame_init()))
		return BE_ERR_INVALID_FORMAT_PARAMETERS;
	mode = cfg->format.LHV1.nMode;
	lame_set_in_samplerate(gf, cfg->format.LHV1.dwSampleRate);
	lame_set_out_samplerate(gf, cfg->format.LHV1.dwReSampleRate);
	lame_set_brate(gf, cfg->format.LHV1.dwBitrate);
	lame_set_extension(gf, cfg->format.LHV1.bPrivate);
	lame_set_error_protection(gf, cfg->format.LHV1.bCRC);
	lame_set_copyright(gf, cfg->format.LHV1.bCopyright);
	lame_set_original(gf, cfg->format.LHV1.bOriginal);
	lame_set_bWriteVbrTag(gf, cfg->format.LHV1.bWriteVBRHeader);
	lame_set_num_channels(gf, mode == BE_MP3_MODE_MONO ? 1 : 2);
	lame_set_mode(gf, (MPEG_mode)mode);
	if (lame_init_params(gf) < 0) {
		lame_close(gf);
		return BE_ERR_INVALID_FORMAT_PARAMETERS;
	}
	pthread_mutex_lock(&streams_mu);
	for (h = 0; h < MAX_STREAMS && streams[h]; h++)
		;
	if (h < MAX_STREAMS)
		streams[h] = gf;
	pthread_mutex_unlock(&streams_mu);
	if (h == MAX_STREAMS) {
		lame_close(gf);
		return BE_ERR_NO_MORE_HANDLES;
	}
	*phbeStream = h + 1;
	*dwSamples = lame_get_framesize(gf) * lame_get_num_channels(gf);
	/* LAME's worst case for one call: 1.25 * samples per channel + 7200 */
	*dwBufferSize = lame_get_framesize(gf) * 5 / 4 + 7200;
	return BE_ERR_SUCCESSFUL;
}

uint32_t beEncodeChunk(uint32_t hbeStream, uint32_t nSamples, short *pSamples, unsigned char *pOutput, uint32_t *pdwOutput)
{
	lame_global_flags *gf = stream(hbeStream);
	int n;
	if (!gf)
		return BE_ERR_INVALID_HANDLE;
	if (lame_get_num_channels(gf) == 2)
		n = lame_encode_buffer_interleaved(gf, pSamples, nSamples / 2, pOutput, 0);
	else
		n = lame_encode_buffer(gf, pSamples, pSamples, nSamples, pOutput, 0);
	if (n < 0)
		return BE_ERR_INVALID_FORMAT_PARAMETERS;
	*pdwOutput = n;
	return BE_ERR_SUCCESSFUL;
}

uint32_t beDeinitStream(uint32_t hbeStream, unsigned char *pOutput, uint32_t *pdwOutput)
{
	lame_global_flags *gf = stream(hbeStream);
	int n;
	if (!gf)
		return BE_ERR_INVALID_HANDLE;
	n = lame_encode_flush(gf, pOutput, 0);
	if (n < 0)
		return BE_ERR_INVALID_FORMAT_PARAMETERS;
	*pdwOutput = n;
	return BE_ERR_SUCCESSFUL;
}

uint32_t beCloseStream(uint32_t hbeStream)
{
	lame_global_flags *gf = stream(hbeStream);
	if (!gf)
		return BE_ERR_INVALID_HANDLE;
	lame_close(gf);
	pthread_mutex_lock(&streams_mu);
	streams[hbeStream - 1] = NULL;
	pthread_mutex_unlock(&streams_mu);
	return BE_ERR_SUCCESSFUL;
}
