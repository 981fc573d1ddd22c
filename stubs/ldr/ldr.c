/*
 * Stand-in for the native ldr.dll (plugin loader, licence and crypto library), as called through
 * DllImport by 008 Loader.cs and INodeWrapper.cs, 007 Disk/Cryptor.cs and 003 Services/Firebird/HashManager.cs.
 * Licence, registration, trial and dongle calls always refuse. Crypto is AES-256-CBC (OpenSSL) with a key
 * derived from the service id given to SetService; the digest is SHA-256, written and checked as hex text.
 * All entry points are cdecl; LPWStr strings arrive as UTF-16, a C# bool return is a 4-byte int.
 */
#include <stdint.h>
#include <string.h>
#include <openssl/evp.h>

#define EXPORT __attribute__((visibility("default")))

/* ---- loader and licence: always refuse ---- */

/* The interop Version struct passed by value; its fields are not read. */
struct ldr_version { int major, minor, build, revision; };

EXPORT int InitializeLoader(struct ldr_version guiVersion, const uint16_t *pluginPath, int service,
	void (*onPluginFound)(void), void *events)
{
	return -1; /* LI_REGISTRATION_FATAL_ERROR; no plugin reported, no callback called */
}

/* The caller's Registration and BuildEnum (unregistered, Undefined) are left as they are. */
EXPORT void RegistrationLoader(void *reg) {}
EXPORT void BuildInfoLoader(int *build) {}
EXPORT int DeinitializeLoader(void) { return 0; }
EXPORT int CheckRegistrationKeyLicense(const char *name, const char *company, const char *key) { return 0; }
EXPORT int CheckDoesAllowTemporaryKey(void) { return 0; }
EXPORT int CheckRegistrationKeyLicenseCE(const uint8_t *key, int keyLength) { return 0; }
EXPORT int InstallRegistrationKeyLicense(const char *name, const char *company, const char *key) { return 0; }
EXPORT void InstallRegistrationKeyLicenseCE(const uint8_t *key, int keyLength) {}
EXPORT int GenerateHardwareIDFile_CE(const uint16_t *path) { return 0; }

/* ---- plugin trampolines: hand the name or the properties to the plugin's callback ---- */

EXPORT void gCallerHelper1(void *This, void *callback, void *handler, const uint16_t *name)
{
	if (callback)
		((void (*)(void *, const uint16_t *))callback)(handler, name);
}

EXPORT void gCallerHelper2(void *This, void *callback, void *handler, void *props, int size)
{
	if (callback)
		((void (*)(void *, void *, int))callback)(handler, props, size);
}

/* ---- crypto: AES-256-CBC, key per service ---- */

static int service_, savedService_;

EXPORT int SetService(int service, const uint16_t *version) { service_ = service; return 0; }
EXPORT int BackUpService(void) { savedService_ = service_; return 0; }
EXPORT int RestoreService(void) { service_ = savedService_; return 0; }

/* Encrypts (enc 1) or decrypts n bytes; pad adds/removes PKCS#7 padding. A NULL iv is all zeros.
   Returns the bytes written, or -1. */
static int aes(int enc, int pad, const uint8_t *src, int n, uint8_t *dst, const uint8_t *iv)
{
	static const uint8_t zero[16];
	uint8_t key[32], seed[20] = "ldr stand-in key";
	int len = 0, fin = 0, ok;
	EVP_CIPHER_CTX *ctx;

	if (n < 0 || (n % 16 && !(enc && pad)) || (!enc && pad && n == 0))
		return -1;
	memcpy(seed + 16, &service_, 4);
	EVP_Digest(seed, sizeof seed, key, NULL, EVP_sha256(), NULL);
	ctx = EVP_CIPHER_CTX_new();
	ok = ctx && EVP_CipherInit_ex(ctx, EVP_aes_256_cbc(), NULL, key, iv ? iv : zero, enc)
		&& EVP_CIPHER_CTX_set_padding(ctx, pad)
		&& EVP_CipherUpdate(ctx, dst, &len, src, n)
		&& EVP_CipherFinal_ex(ctx, dst + len, &fin);
	EVP_CIPHER_CTX_free(ctx);
	return ok ? len + fin : -1;
}

/* Whole 16-byte blocks, no padding; the caller chains the IV. */
EXPORT int EncryptBlock(uint8_t *src, int srcOffset, int srcSize, uint8_t *dest, int destOffset, const uint8_t *iv)
{
	return aes(1, 0, src + srcOffset, srcSize, dest + destOffset, iv);
}

EXPORT int DecryptBlock(uint8_t *src, int srcOffset, int srcSize, uint8_t *dest, int destOffset, const uint8_t *iv)
{
	return aes(0, 0, src + srcOffset, srcSize, dest + destOffset, iv);
}

/* Any length; writes (srcSize / 16 + 1) * 16 bytes. */
EXPORT int EncryptFinalBlock(uint8_t *src, int srcOffset, int srcSize, uint8_t *dest, int destOffset, const uint8_t *iv)
{
	return aes(1, 1, src + srcOffset, srcSize, dest + destOffset, iv);
}

/* Whole blocks; removes the padding and returns the plain length, -1 if the padding is wrong. */
EXPORT int DecryptFinalBlock(uint8_t *src, int srcOffset, int srcSize, uint8_t *dest, int destOffset, const uint8_t *iv)
{
	return aes(0, 1, src + srcOffset, srcSize, dest + destOffset, iv);
}

/* One-shot form of the final blocks with a zero IV: direction 0 encrypts, 1 decrypts. */
EXPORT int Crypt(uint8_t *data, int size, uint8_t *buffer, int *count, int direction)
{
	*count = aes(direction == 0, 1, data, size, buffer, NULL);
	if (*count >= 0)
		return 0;
	*count = 0;
	return -1;
}

/* ---- digest: SHA-256 as 64 upper-case hex characters ---- */

static EVP_MD_CTX *sign_, *verify_;

static void update(EVP_MD_CTX **ctx, const void *data, int size)
{
	if (!*ctx) {
		*ctx = EVP_MD_CTX_new();
		EVP_DigestInit_ex(*ctx, EVP_sha256(), NULL);
	}
	if (data && size > 0)
		EVP_DigestUpdate(*ctx, data, size);
}

/* Adds the last bytes, writes the hex digest with its NUL into text and starts a new digest. */
static void finish(EVP_MD_CTX **ctx, const void *data, int size, char text[65])
{
	uint8_t md[32];
	int i;

	update(ctx, data, size);
	EVP_DigestFinal_ex(*ctx, md, NULL);
	EVP_DigestInit_ex(*ctx, EVP_sha256(), NULL);
	for (i = 0; i < 32; i++)
		text[2 * i] = "0123456789ABCDEF"[md[i] >> 4], text[2 * i + 1] = "0123456789ABCDEF"[md[i] & 15];
	text[64] = 0;
}

EXPORT void Update(const void *data, int size) { update(&sign_, data, size); }

EXPORT int Finalize(const void *data, int size, char *result, int resultSize)
{
	char text[65];

	finish(&sign_, data, size, text);
	if (!result || resultSize < (int)sizeof text)
		return 0;
	memcpy(result, text, sizeof text);
	return 1;
}

/* The sign is checked by VerifyData only. */
EXPORT void UpdateVerify(const void *data, int size, const char *sign, int signSize) { update(&verify_, data, size); }

EXPORT int VerifyData(const void *data, int size, const char *sign, int signSize)
{
	char text[65];

	finish(&verify_, data, size, text);
	return sign && signSize == 64 && memcmp(sign, text, 64) == 0;
}
