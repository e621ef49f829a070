// hcuCore: the track model that hcuGui reaches through Module (hcuGui.Module.cs).
#include <algorithm>
#include <cmath>
#include <fstream>
#include <sstream>
#include <string>
#include <vector>
using namespace std;

enum { NODE, ROOM, FEATURE, ELEMENT, START };
// Properties by index: wall, ceiling and floor textures, ceiling, floor, x, y, z, angle, element type;
// has[kind] holds a bit for each property that kind has.
static const int has[] = { 0x60, 0x1F, 0x1F, 0x3E0, 0x1E0 };
struct selectable { int kind, sel = 0; float v[10] = { 72, 51, 51, 4, 0, 0, 0, 0, 0, 202 }; };
struct node : selectable {};
struct point : selectable {};
struct element : point {};
struct room : selectable { vector<node*> n; };
struct feature : room {};
struct manager {
	vector<room*> r, f;
	vector<element*> e;
	element s[10];
	ofstream out;
	manager() { for (element& p : s) p.kind = START; }
};
struct selectableVector : vector<selectable*> {};
struct comboBoxList { vector<selectable*> s; vector<string> n; };

template <class T> static T* make(int kind, float x = 0, float y = 0) {
	T* t = new T;
	t->kind = kind;
	t->v[5] = x;
	t->v[6] = y;
	return t;
}

static void get(istream& in, selectable* s, int a, int b) { while (a < b) in >> s->v[a++]; }
static void put(ostream& o, selectable* s, int a, int b) { while (a < b) o << ' ' << s->v[a++]; }

static void read(istream& in, manager* m) {
	string w;
	int n;
	while (in >> w) {
		if (w == "room" || w == "feature") {
			room* r = w == "room" ? make<room>(ROOM) : make<feature>(FEATURE);
			(r->kind == ROOM ? m->r : m->f).push_back(r);
			get(in, r, 0, 5);
			for (in >> n; n > 0 && in; n--) {
				r->n.push_back(make<node>(NODE));
				get(in, r->n.back(), 5, 7);
			}
		} else if (w == "element") {
			m->e.push_back(make<element>(ELEMENT));
			get(in, m->e.back(), 9, 10);
			get(in, m->e.back(), 5, 9);
		} else if (w == "start" && in >> n && n >= 0 && n < 10) {
			get(in, &m->s[n], 5, 9);
		}
	}
}

// Writes the track, or only its selected rooms, features and elements; start positions on request.
static void write(ostream& o, manager* m, bool selected, bool starts) {
	for (int k = 0; k < 2; k++) {
		for (room* r : k ? m->f : m->r) {
			if (selected && !r->sel) continue;
			o << (k ? "feature" : "room");
			put(o, r, 0, 5);
			o << ' ' << r->n.size();
			for (node* d : r->n) put(o, d, 5, 7);
			o << '\n';
		}
	}
	for (element* e : m->e) {
		if (selected && !e->sel) continue;
		o << "element";
		put(o, e, 9, 10);
		put(o, e, 5, 9);
		o << '\n';
	}
	for (int i = 0; starts && i < 10; i++) {
		o << "start " << i;
		put(o, &m->s[i], 5, 9);
		o << '\n';
	}
}

// Start positions, elements, then the nodes of features and rooms.
static vector<selectable*> points(manager* m) {
	vector<selectable*> p;
	for (element& s : m->s) p.push_back(&s);
	p.insert(p.end(), m->e.begin(), m->e.end());
	for (room* r : m->f) p.insert(p.end(), r->n.begin(), r->n.end());
	for (room* r : m->r) p.insert(p.end(), r->n.begin(), r->n.end());
	return p;
}

static float bound(manager* m, int i, float sign) {
	float b = sign * m->s[0].v[i];
	for (selectable* s : points(m)) b = max(b, sign * s->v[i]);
	return sign * b;
}

static bool inside(room* r, float x, float y) {
	bool in = false;
	for (size_t i = 0, j = r->n.size() - 1; i < r->n.size(); j = i++) {
		float *a = r->n[i]->v + 5, *b = r->n[j]->v + 5;
		if ((a[1] > y) != (b[1] > y) && x < (b[0] - a[0]) * (y - a[1]) / (b[1] - a[1]) + a[0]) in = !in;
	}
	return in;
}

// The index of the first room that holds the point, or -1.
static int holder(manager* m, float x, float y) {
	for (size_t i = 0; i < m->r.size(); i++) if (inside(m->r[i], x, y)) return i;
	return -1;
}

static node* at(room* r, size_t i) { return r->n[i % r->n.size()]; }
static bool same(node* a, node* b) { return a->v[5] == b->v[5] && a->v[6] == b->v[6]; }

extern "C" {
// a new empty track with its ten start positions
manager* aaa() { return new manager; }
// the track read from a file, or null when it can't be opened
manager* aab(const char* name) {
	ifstream in(name);
	if (!in) return nullptr;
	manager* m = new manager;
	read(in, m);
	return m;
}
// open the file name for writing
void aad(manager* m, const char* name) { m->out.open(name); }
// write the track to the open file
void abj(manager* m) { write(m->out, m, false, true); m->out.flush(); }
// close the file
void aae(manager* m) { m->out.close(); }
// a copy of the track, or of its selected rooms, features and elements alone
manager* aaj(manager* m, int selected) {
	stringstream s;
	write(s, m, selected, !selected);
	manager* c = new manager;
	read(s, c);
	return c;
}
// add copies of the rooms, features and elements of from to the track
void aan(manager* m, manager* from) {
	stringstream s;
	write(s, from, false, false);
	read(s, m);
}
// remove the selected rooms, features and elements from the track
void aap(manager* m) {
	auto drop = [](auto& v) { v.erase(remove_if(v.begin(), v.end(), [](selectable* s) { return s->sel; }), v.end()); };
	drop(m->r);
	drop(m->f);
	drop(m->e);
}
// the start position, element or node within r of (x, y), else the feature or room that holds it, else null
selectable* aaf(manager* m, float x, float y, float r) {
	for (selectable* s : points(m)) if (hypot(s->v[5] - x, s->v[6] - y) <= r) return s;
	for (room* q : m->f) if (inside(q, x, y)) return q;
	int i = holder(m, x, y);
	return i < 0 ? nullptr : m->r[i];
}
// add a new room
room* aag(manager* m) { m->r.push_back(make<room>(ROOM)); return m->r.back(); }
// add a new feature
feature* aah(manager* m) { m->f.push_back(make<feature>(FEATURE)); return (feature*)m->f.back(); }
// add a new element at (x, y)
element* aai(manager* m, float x, float y) { m->e.push_back(make<element>(ELEMENT, x, y)); return m->e.back(); }
// how many rooms, features, elements
int aax(manager* m) { return m->r.size(); }
int aay(manager* m) { return m->f.size(); }
int aaz(manager* m) { return m->e.size(); }
// room i, feature i, element i
room* aak(manager* m, unsigned i) { return m->r[i]; }
feature* aal(manager* m, unsigned i) { return (feature*)m->f[i]; }
element* aam(manager* m, unsigned i) { return m->e[i]; }
// start position i, 0 to 9
element* aao(manager* m, int i) { return &m->s[i]; }
// largest x, smallest x, largest y, smallest y of every node, element and start position
float abl(manager* m) { return bound(m, 5, 1); }
float abm(manager* m) { return bound(m, 5, -1); }
float abn(manager* m) { return bound(m, 6, 1); }
float abo(manager* m) { return bound(m, 6, -1); }
// compile the track into the game's track source
void abk(manager* m, const char* name) {
	ofstream o(name);
	auto walls = [&](room* r) {
		o << "Floor = " << r->v[4] << ", 1, " << r->v[2] << "\nCeiling = " << r->v[3] << ", 1, " << r->v[1] << '\n';
		for (node* d : r->n) o << "Wall = " << d->v[5] << ", " << d->v[6] << ", 1, " << r->v[0] << '\n';
	};
	auto place = [&](selectable* s, const char* section) {
		int p = holder(m, s->v[5], s->v[6]);
		if (p >= 0) o << '[' << section << "]\nSection = " << p << "\nPosition = " << s->v[5] << ", " << s->v[6] << ", " << s->v[7] << "\nOrientation = " << s->v[8] << '\n';
		return p >= 0;
	};
	for (size_t i = 0; i < m->r.size(); i++) {
		o << "[Room]\nId = " << i << '\n';
		walls(m->r[i]);
	}
	int id = 0;
	for (room* f : m->f) {
		int p = f->n.empty() ? -1 : holder(m, f->n[0]->v[5], f->n[0]->v[6]);
		if (p < 0) continue;
		o << "[Feature]\nId = " << id++ << "\nParent = " << p << '\n';
		walls(f);
	}
	o << "[Connection_List]\n";
	for (size_t a = 0; a < m->r.size(); a++)
		for (size_t b = a + 1; b < m->r.size(); b++)
			for (size_t i = 0; i < m->r[a]->n.size(); i++)
				for (size_t j = 0; j < m->r[b]->n.size(); j++)
					if (same(at(m->r[a], i), at(m->r[b], j + 1)) && same(at(m->r[a], i + 1), at(m->r[b], j)))
						o << a << ", " << i << ", " << b << ", " << j << '\n';
	for (element& s : m->s) place(&s, "Initial_Position");
	for (element* e : m->e) if (place(e, "Free_Element")) o << "Element_Type = 1, " << e->v[9] << '\n';
}
// a room's or feature's node count, its node i, and a new node at (x, y) added to it
int yk(room* r) { return r->n.size(); }
node* yi(room* r, int i) { return r->n[i]; }
void yj(room* r, float x, float y) { r->n.push_back(make<node>(NODE, x, y)); }
// a node's x, y
float xw(node* n) { return n->v[5]; }
float xy(node* n) { return n->v[6]; }
// a point's x, y
float wu(point* p) { return p->v[5]; }
float ww(point* p) { return p->v[6]; }
// an element's type
int xo(element* e) { return e->v[9]; }
// whether it is selected; select or deselect it
int wq(selectable* s) { return s->sel; }
void wr(selectable* s, int b) { s->sel = b; }
// its kind: 0 node, 1 room, 2 feature, 3 element, 4 start position
int wp(selectable* s) { return s->kind; }
// property i into v, when it has that property
int ws(selectable* s, int i, float* v) {
	if (has[s->kind] >> i & 1) *v = s->v[i];
	return has[s->kind] >> i & 1;
}
// set property i, when it has that property
void wt(selectable* s, int i, float v) { if (has[s->kind] >> i & 1) s->v[i] = v; }
// move it by (x, y); a room or feature moves all its nodes
void wv(selectable* s, float x, float y) {
	if (s->kind == ROOM || s->kind == FEATURE) {
		for (node* d : ((room*)s)->n) wv(d, x, y);
	} else {
		s->v[5] += x;
		s->v[6] += y;
	}
}
// a new selection; empty it; its size; its i-th object, null past the end; add to it
selectableVector* aqz() { return new selectableVector; }
void aqy(selectableVector* v) { v->clear(); }
int arb(selectableVector* v) { return v->size(); }
selectable* ara(selectableVector* v, int i) { return i < (int)v->size() ? (*v)[i] : nullptr; }
void arc(selectableVector* v, selectable* s) { v->push_back(s); }
// a new comboBoxList; fill it from a track; its count; its i-th object
comboBoxList* are() { return new comboBoxList; }
void ard(comboBoxList* c, manager* m) {
	c->s.clear();
	c->n.clear();
	auto add = [&](selectable* s, const char* name, size_t i) { c->s.push_back(s); c->n.push_back(name + to_string(i + 1)); };
	for (size_t i = 0; i < m->r.size(); i++) add(m->r[i], "Room ", i);
	for (size_t i = 0; i < m->f.size(); i++) add(m->f[i], "Feature ", i);
	for (size_t i = 0; i < m->e.size(); i++) add(m->e[i], "Element ", i);
	for (size_t i = 0; i < 10; i++) add(&m->s[i], "Start position ", i);
}
int arg(comboBoxList* c) { return c->s.size(); }
selectable* arh(comboBoxList* c, int i) { return c->s[i]; }
// an object's display name; "Node" for one not in the list
const char* arf(comboBoxList* c, selectable* s) {
	for (size_t i = 0; i < c->s.size(); i++) if (c->s[i] == s) return c->n[i].c_str();
	return "Node";
}
}
