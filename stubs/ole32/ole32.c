/* Stand-in for Windows OLE32 (ole32.dll) and shlwapi.dll's IStream_Size, for Linux.
 *
 * StgCreateDocfile / StgOpenStorage give COM objects (vtables in the Windows order of IStorage,
 * IStream and IEnumSTATSTG, IUnknown first) over real OLE2 compound files, read and written
 * through libgsf. The element tree is held in memory (a stream's data is read from the file
 * when first used); the file is rewritten in place on Commit and when the root storage is
 * released (direct mode). grfMode: read-only objects refuse writes, STGM_CREATE replaces an
 * element or file that exists (else STG_E_FILEALREADYEXISTS), an element open already cannot be
 * opened again (direct-mode children are exclusive), and the file is locked (flock) for the root's
 * life: writers and exclusive readers alone, other readers shared.
 *
 * CLSIDFromProgID knows only "Excel.Application" = {00024500-0000-0000-C000-000000000046}, the
 * CLSID the Excel stand-in's [ComImport] base class carries; CoCreateInstance creates that class
 * as a plain IUnknown object, which is how Mono creates a class whose base is a [ComImport] class.
 * Mono looks for its own CoCreateInstance by the bare name ole32.dll, which finds this library by
 * its soname only once a DllImport of the project has loaded it (see the Makefile).
 */
#include <gsf/gsf.h>
#include <errno.h>
#include <fcntl.h>
#include <stdint.h>
#include <string.h>
#include <sys/file.h>
#include <unistd.h>

typedef int32_t HRESULT;
#define S_OK 0
#define S_FALSE 1
#define E_NOINTERFACE ((HRESULT)0x80004002)
#define REGDB_E_CLASSNOTREG ((HRESULT)0x80040154)
#define CO_E_CLASSSTRING ((HRESULT)0x800401F3)
#define STG_E_INVALIDFUNCTION ((HRESULT)0x80030001)
#define STG_E_FILENOTFOUND ((HRESULT)0x80030002)
#define STG_E_PATHNOTFOUND ((HRESULT)0x80030003)
#define STG_E_ACCESSDENIED ((HRESULT)0x80030005)
#define STG_E_WRITEFAULT ((HRESULT)0x8003001D)
#define STG_E_READFAULT ((HRESULT)0x8003001E)
#define STG_E_SHAREVIOLATION ((HRESULT)0x80030020)
#define STG_E_FILEALREADYEXISTS ((HRESULT)0x80030050)
#define STG_E_INVALIDNAME ((HRESULT)0x800300FC)
#define STG_E_UNIMPLEMENTEDFUNCTION ((HRESULT)0x800300FE)
#define STG_E_REVERTED ((HRESULT)0x80030102)
#define STGM_CREATE 0x1000
#define STATFLAG_NONAME 1

typedef struct {
	gunichar2 *pwcsName;
	uint32_t type;
	uint64_t cbSize;
	uint32_t mtime[2], ctime[2], atime[2];
	uint32_t grfMode, grfLocksSupported;
	guint8 clsid[16];
	uint32_t grfStateBits, reserved;
} STATSTG;

typedef struct Node {
	char *name;          /* UTF-8 */
	int dir;             /* a storage, else a stream */
	GPtrArray *kids;     /* storages: child Nodes */
	GByteArray *data;    /* streams: the content, NULL until read */
	GsfInput *src;       /* streams: where the content is read from */
	int open;            /* objects open on the element */
	guint8 clsid[16];
} Node;

typedef struct {
	int refs;            /* objects alive on the file */
	char *path;
	int fd;              /* holds the lock; -1 once the root is released */
	int dirty;
	Node *root;
	GPtrArray *dead;     /* destroyed elements, freed with the file */
	GsfInfile *in;
} File;

/* One object type for all interfaces: kind is the first byte of the interface's IID. */
typedef struct {
	void **vtbl;
	int refs, kind, mode;
	File *file;
	Node *node;
	gint64 pos;          /* streams */
	GPtrArray *list;     /* enumerators: the elements as they were */
	guint at;
} Obj;

enum { UNKNOWN = 0, STORAGE = 0x0B, STREAM = 0x0C, ENUM = 0x0D };
static const guint8 iid_base[16] = { 0,0,0,0, 0,0, 0,0, 0xC0,0,0,0,0,0,0,0x46 };
static const guint8 clsid_excel[16] = { 0,0x45,0x02,0, 0,0, 0,0, 0xC0,0,0,0,0,0,0,0x46 };
static void *vt_storage[18], *vt_stream[14], *vt_enum[7], *vt_unknown[3];

/* Mono may release objects from its finalizer thread. */
static GRecMutex mu;
#define LOCK g_autoptr(GRecMutexLocker) lk_ = g_rec_mutex_locker_new(&mu)
#define LIVE(o) if ((o)->file->fd < 0) return STG_E_REVERTED
#define WRITABLE(o) if (!((o)->mode & 3)) return STG_E_ACCESSDENIED

static Node *node_new(const char *name, int dir)
{
	Node *n = g_new0(Node, 1);
	n->name = g_strdup(name);
	n->dir = dir;
	if (dir)
		n->kids = g_ptr_array_new();
	return n;
}

/* An element and the elements below it. */
static void node_free(Node *n)
{
	for (guint i = 0; n->kids && i < n->kids->len; i++)
		node_free(n->kids->pdata[i]);
	if (n->kids)
		g_ptr_array_free(n->kids, TRUE);
	if (n->data)
		g_byte_array_free(n->data, TRUE);
	if (n->src)
		g_object_unref(n->src);
	g_free(n->name);
	g_free(n);
}

static Node *load(GsfInfile *in, const char *name)
{
	Node *n = node_new(name, 1);
	gsf_infile_msole_get_class_id(GSF_INFILE_MSOLE(in), n->clsid);
	for (int i = 0; i < gsf_infile_num_children(in); i++) {
		GsfInput *c = gsf_infile_child_by_index(in, i);
		const char *cn = gsf_infile_name_by_index(in, i);
		Node *k;
		if (gsf_infile_num_children(GSF_INFILE(c)) >= 0) {
			k = load(GSF_INFILE(c), cn);
			g_object_unref(c);
		} else {
			k = node_new(cn, 0);
			k->src = c;
		}
		g_ptr_array_add(n->kids, k);
	}
	return n;
}

/* A stream's content, read from the file on first use. */
static GByteArray *content(Node *n)
{
	if (!n->data) {
		gsf_off_t size = gsf_input_size(n->src);
		GByteArray *d = g_byte_array_sized_new(size);
		g_byte_array_set_size(d, size);
		if (size && !gsf_input_read(n->src, size, d->data)) {
			g_byte_array_free(d, TRUE);
			return NULL;
		}
		n->data = d;
		g_clear_object(&n->src);
	}
	return n->data;
}

static gboolean read_all(Node *n)
{
	for (guint i = 0; n->dir && i < n->kids->len; i++)
		if (!read_all(n->kids->pdata[i]))
			return FALSE;
	return n->dir || content(n);
}

static gboolean save(GsfOutfile *out, Node *n)
{
	gboolean ok = gsf_outfile_msole_set_class_id(GSF_OUTFILE_MSOLE(out), n->clsid);
	for (guint i = 0; i < n->kids->len; i++) {
		Node *k = n->kids->pdata[i];
		GsfOutput *c = gsf_outfile_new_child(out, k->name, k->dir);
		ok = (k->dir ? save(GSF_OUTFILE(c), k) : gsf_output_write(c, k->data->len, k->data->data)) && ok;
		ok = gsf_output_close(c) && ok;
		g_object_unref(c);
	}
	return ok;
}

/* Writes the whole tree over the file, in place, so the lock and hard links stay. */
static HRESULT flush(File *f)
{
	if (!read_all(f->root))
		return STG_E_READFAULT;
	g_clear_object(&f->in);
	FILE *fp;
	if (ftruncate(f->fd, 0) || lseek(f->fd, 0, SEEK_SET) || !(fp = fdopen(dup(f->fd), "wb")))
		return STG_E_WRITEFAULT;
	GsfOutput *sink = gsf_output_stdio_new_FILE(f->path, fp, FALSE);
	GsfOutfile *ole = gsf_outfile_msole_new(sink);
	gboolean ok = save(ole, f->root);
	ok = gsf_output_close(GSF_OUTPUT(ole)) && ok; /* closes the sink too */
	g_object_unref(ole);
	g_object_unref(sink);
	f->dirty = !ok;
	return ok ? S_OK : STG_E_WRITEFAULT;
}

static Obj *obj_new(void **vtbl, int kind, int mode, File *f, Node *n)
{
	Obj *o = g_new0(Obj, 1);
	o->vtbl = vtbl;
	o->refs = 1;
	o->kind = kind;
	o->mode = mode;
	o->file = f;
	o->node = n;
	if (f)
		f->refs++;
	if (n)
		n->open++;
	return o;
}

static HRESULT QueryInterface(Obj *o, const guint8 *iid, void **out)
{
	if (memcmp(iid + 1, iid_base + 1, 15) || (iid[0] && iid[0] != o->kind)) {
		*out = NULL;
		return E_NOINTERFACE;
	}
	LOCK;
	o->refs++;
	*out = o;
	return S_OK;
}

static uint32_t AddRef(Obj *o)
{
	LOCK;
	return ++o->refs;
}

static uint32_t Release(Obj *o)
{
	LOCK;
	if (--o->refs)
		return o->refs;
	File *f = o->file;
	Node *n = o->node;
	if (o->list)
		g_ptr_array_free(o->list, TRUE);
	if (n)
		n->open--;
	g_free(o);
	if (!f)
		return 0;
	if (n == f->root && f->fd >= 0) {
		if (f->dirty)
			flush(f);
		close(f->fd);
		f->fd = -1;
	}
	if (--f->refs == 0) {
		node_free(f->root);
		g_ptr_array_set_free_func(f->dead, (GDestroyNotify)node_free);
		g_ptr_array_free(f->dead, TRUE);
		g_clear_object(&f->in);
		g_free(f->path);
		g_free(f);
	}
	return 0;
}

static HRESULT unimplemented(void)
{
	return STG_E_UNIMPLEMENTEDFUNCTION;
}

static HRESULT done(void)
{
	return S_OK;
}

static void stat_fill(Node *n, STATSTG *st, uint32_t flag, int mode)
{
	memset(st, 0, sizeof *st);
	if (!(flag & STATFLAG_NONAME))
		st->pwcsName = g_utf8_to_utf16(n->name, -1, NULL, NULL, NULL);
	st->type = n->dir ? 1 : 2;
	if (!n->dir)
		st->cbSize = n->data ? n->data->len : (uint64_t)gsf_input_size(n->src);
	st->grfMode = mode;
	memcpy(st->clsid, n->clsid, 16);
}

static HRESULT Stat(Obj *o, STATSTG *st, uint32_t flag)
{
	LOCK;
	LIVE(o);
	stat_fill(o->node, st, flag, o->mode);
	return S_OK;
}

/* IStream */

static HRESULT Read(Obj *o, void *pv, uint32_t cb, uint32_t *read)
{
	LOCK;
	LIVE(o);
	GByteArray *d = content(o->node);
	if (!d)
		return STG_E_READFAULT;
	uint32_t n = o->pos >= d->len ? 0 : MIN(cb, d->len - o->pos);
	memcpy(pv, d->data + o->pos, n);
	o->pos += n;
	if (read)
		*read = n;
	return S_OK;
}

static void resize(GByteArray *d, guint64 size)
{
	guint old = d->len;
	g_byte_array_set_size(d, size);
	if (size > old)
		memset(d->data + old, 0, size - old);
}

static HRESULT Write(Obj *o, const void *pv, uint32_t cb, uint32_t *written)
{
	LOCK;
	LIVE(o);
	WRITABLE(o);
	GByteArray *d = content(o->node);
	if (!d)
		return STG_E_READFAULT;
	if (o->pos + cb > d->len)
		resize(d, o->pos + cb);
	memcpy(d->data + o->pos, pv, cb);
	o->pos += cb;
	o->file->dirty = 1;
	if (written)
		*written = cb;
	return S_OK;
}

static HRESULT Seek(Obj *o, int64_t move, uint32_t origin, uint64_t *newpos)
{
	LOCK;
	LIVE(o);
	GByteArray *d = content(o->node);
	if (!d)
		return STG_E_READFAULT;
	int64_t p = move + (origin == 1 ? o->pos : origin == 2 ? d->len : 0);
	if (origin > 2 || p < 0)
		return STG_E_INVALIDFUNCTION;
	o->pos = p;
	if (newpos)
		*newpos = p;
	return S_OK;
}

static HRESULT SetSize(Obj *o, uint64_t size)
{
	LOCK;
	LIVE(o);
	WRITABLE(o);
	GByteArray *d = content(o->node);
	if (!d)
		return STG_E_READFAULT;
	resize(d, size);
	o->file->dirty = 1;
	return S_OK;
}

/* IStorage */

static Node *find(Node *dir, const char *name, guint *at)
{
	char *key = g_utf8_casefold(name, -1);
	Node *hit = NULL;
	for (guint i = 0; !hit && i < dir->kids->len; i++) {
		Node *k = dir->kids->pdata[i];
		char *kk = g_utf8_casefold(k->name, -1);
		if (!strcmp(kk, key)) {
			hit = k;
			if (at)
				*at = i;
		}
		g_free(kk);
	}
	g_free(key);
	return hit;
}

/* A new child element: names hold at most 31 characters and none of / \ : ! */
static HRESULT create(Obj *o, const gunichar2 *wname, uint32_t mode, int dir, Obj **out)
{
	LOCK;
	LIVE(o);
	WRITABLE(o);
	glong len;
	g_autofree char *name = g_utf16_to_utf8(wname, -1, &len, NULL, NULL);
	if (!name || !len || len > 31 || strpbrk(name, "/\\:!"))
		return STG_E_INVALIDNAME;
	guint at;
	Node *old = find(o->node, name, &at), *n = node_new(name, dir);
	if (old) {
		if (!(mode & STGM_CREATE)) {
			node_free(n);
			return STG_E_FILEALREADYEXISTS;
		}
		g_ptr_array_add(o->file->dead, g_ptr_array_steal_index(o->node->kids, at));
	}
	if (!dir)
		n->data = g_byte_array_new();
	g_ptr_array_add(o->node->kids, n);
	o->file->dirty = 1;
	*out = obj_new(dir ? vt_storage : vt_stream, dir ? STORAGE : STREAM, mode, o->file, n);
	return S_OK;
}

static HRESULT open_child(Obj *o, const gunichar2 *wname, uint32_t mode, int dir, Obj **out)
{
	LOCK;
	LIVE(o);
	*out = NULL;
	g_autofree char *name = g_utf16_to_utf8(wname, -1, NULL, NULL, NULL);
	Node *n = name ? find(o->node, name, NULL) : NULL;
	if (!n || n->dir != dir)
		return STG_E_FILENOTFOUND;
	if (n->open || ((mode & 3) && !(o->mode & 3)))
		return STG_E_ACCESSDENIED;
	*out = obj_new(dir ? vt_storage : vt_stream, dir ? STORAGE : STREAM, mode, o->file, n);
	return S_OK;
}

static HRESULT CreateStream(Obj *o, const gunichar2 *name, uint32_t mode, uint32_t r1, uint32_t r2, Obj **out)
{
	return create(o, name, mode, 0, out);
}

static HRESULT OpenStream(Obj *o, const gunichar2 *name, void *r1, uint32_t mode, uint32_t r2, Obj **out)
{
	return open_child(o, name, mode, 0, out);
}

static HRESULT CreateStorage(Obj *o, const gunichar2 *name, uint32_t mode, uint32_t r1, uint32_t r2, Obj **out)
{
	return create(o, name, mode, 1, out);
}

static HRESULT OpenStorage(Obj *o, const gunichar2 *name, void *prio, uint32_t mode, void *exclude, uint32_t r, Obj **out)
{
	return open_child(o, name, mode, 1, out);
}

static HRESULT Commit(Obj *o, uint32_t flags)
{
	LOCK;
	LIVE(o);
	return (o->mode & 3) && o->file->dirty ? flush(o->file) : S_OK;
}

static HRESULT EnumElements(Obj *o, uint32_t r1, void *r2, uint32_t r3, Obj **out)
{
	LOCK;
	LIVE(o);
	*out = obj_new(vt_enum, ENUM, 0, o->file, NULL);
	(*out)->list = g_ptr_array_copy(o->node->kids, NULL, NULL);
	return S_OK;
}

static HRESULT DestroyElement(Obj *o, const gunichar2 *wname)
{
	LOCK;
	LIVE(o);
	WRITABLE(o);
	guint at;
	g_autofree char *name = g_utf16_to_utf8(wname, -1, NULL, NULL, NULL);
	if (!name || !find(o->node, name, &at))
		return STG_E_FILENOTFOUND;
	g_ptr_array_add(o->file->dead, g_ptr_array_steal_index(o->node->kids, at));
	o->file->dirty = 1;
	return S_OK;
}

/* IEnumSTATSTG */

static HRESULT Next(Obj *o, uint32_t celt, STATSTG *st, uint32_t *fetched)
{
	LOCK;
	LIVE(o);
	uint32_t n = 0;
	for (; n < celt && o->at < o->list->len; n++)
		stat_fill(o->list->pdata[o->at++], st + n, 0, 0);
	if (fetched)
		*fetched = n;
	return n == celt ? S_OK : S_FALSE;
}

static HRESULT Skip(Obj *o, uint32_t celt)
{
	LOCK;
	guint left = o->list->len - o->at;
	o->at += MIN(celt, left);
	return celt <= left ? S_OK : S_FALSE;
}

static HRESULT Reset(Obj *o)
{
	LOCK;
	o->at = 0;
	return S_OK;
}

static HRESULT Clone(Obj *o, Obj **out)
{
	LOCK;
	LIVE(o);
	*out = obj_new(vt_enum, ENUM, 0, o->file, NULL);
	(*out)->list = g_ptr_array_copy(o->list, NULL, NULL);
	(*out)->at = o->at;
	return S_OK;
}

#define UNIMPL (void *)unimplemented
static void *vt_unknown[3] = { QueryInterface, AddRef, Release };
static void *vt_storage[18] = { QueryInterface, AddRef, Release, CreateStream, OpenStream, CreateStorage,
	OpenStorage, UNIMPL /* CopyTo */, UNIMPL /* MoveElementTo */, Commit, UNIMPL /* Revert */,
	EnumElements, DestroyElement, UNIMPL /* RenameElement */, UNIMPL /* SetElementTimes */,
	UNIMPL /* SetClass */, UNIMPL /* SetStateBits */, Stat };
static void *vt_stream[14] = { QueryInterface, AddRef, Release, Read, Write, Seek, SetSize,
	UNIMPL /* CopyTo */, (void *)done /* Commit: direct mode */, UNIMPL /* Revert */,
	UNIMPL /* LockRegion */, UNIMPL /* UnlockRegion */, Stat, UNIMPL /* Clone */ };
static void *vt_enum[7] = { QueryInterface, AddRef, Release, Next, Skip, Reset, Clone };

/* Opens (or creates) the file, locks it and makes the root storage. */
static HRESULT open_file(const gunichar2 *wname, uint32_t mode, int create, Obj **out)
{
	*out = NULL;
	g_autofree char *path = wname ? g_utf16_to_utf8(wname, -1, NULL, NULL, NULL) : NULL;
	if (!path)
		return STG_E_INVALIDNAME;
	int fd = open(path, ((mode & 3) || create ? O_RDWR : O_RDONLY) |
		(create ? O_CREAT | (mode & STGM_CREATE ? 0 : O_EXCL) : 0), 0666);
	if (fd < 0)
		return errno == EEXIST ? STG_E_FILEALREADYEXISTS : errno == EACCES ? STG_E_ACCESSDENIED :
			create ? STG_E_PATHNOTFOUND : STG_E_FILENOTFOUND;
	int share = mode & 0x70;
	if (flock(fd, ((mode & 3) || share == 0x10 || share == 0x30 ? LOCK_EX : LOCK_SH) | LOCK_NB)) {
		close(fd);
		return STG_E_SHAREVIOLATION;
	}
	File *f = g_new0(File, 1);
	f->fd = fd;
	f->dead = g_ptr_array_new();
	if (create) {
		f->root = node_new(path, 1);
	} else {
		GsfInput *src = gsf_input_stdio_new(path, NULL);
		f->in = src ? gsf_infile_msole_new(src, NULL) : NULL;
		g_clear_object(&src);
		if (!f->in) {
			close(fd);
			g_ptr_array_free(f->dead, TRUE);
			g_free(f);
			return STG_E_FILEALREADYEXISTS;
		}
		f->root = load(f->in, path);
	}
	f->path = g_steal_pointer(&path);
	*out = obj_new(vt_storage, STORAGE, mode, f, f->root);
	HRESULT hr = create ? flush(f) : S_OK;
	if (hr != S_OK)
		Release(*out), *out = NULL;
	return hr;
}

HRESULT StgCreateDocfile(const gunichar2 *name, uint32_t mode, uint32_t reserved, Obj **out)
{
	LOCK;
	return open_file(name, mode, 1, out);
}

HRESULT StgOpenStorage(const gunichar2 *name, void *priority, uint32_t mode, void *exclude, uint32_t reserved, Obj **out)
{
	LOCK;
	return open_file(name, mode, 0, out);
}

/* shlwapi: the stream's size, through its own Stat. */
HRESULT IStream_Size(Obj *stream, uint64_t *size)
{
	STATSTG st;
	HRESULT hr = ((HRESULT (*)(Obj *, STATSTG *, uint32_t))stream->vtbl[12])(stream, &st, STATFLAG_NONAME);
	if (hr == S_OK)
		*size = st.cbSize;
	return hr;
}

HRESULT CLSIDFromProgID(const gunichar2 *progid, guint8 *clsid)
{
	g_autofree char *name = progid ? g_utf16_to_utf8(progid, -1, NULL, NULL, NULL) : NULL;
	if (!name || g_ascii_strcasecmp(name, "Excel.Application"))
		return CO_E_CLASSSTRING;
	memcpy(clsid, clsid_excel, 16);
	return S_OK;
}

HRESULT CoCreateInstance(const guint8 *clsid, void *outer, uint32_t context, const guint8 *iid, void **out)
{
	*out = NULL;
	if (memcmp(clsid, clsid_excel, 16))
		return REGDB_E_CLASSNOTREG;
	Obj *o = obj_new(vt_unknown, UNKNOWN, 0, NULL, NULL);
	HRESULT hr = QueryInterface(o, iid, out);
	Release(o);
	return hr;
}
