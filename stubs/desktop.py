#!/usr/bin/env python3
"""Stand-in for Power BI Desktop with its local Analysis Services engine (not the real program).

Usage: desktop.py <file.pbix>. The model is the file's DataModelSchema entry (UTF-16 LE TMSL, as in .pbit
files); a table's "rows" (lists in column order, or objects by column name) stand for the engine's stored
data. No entry = a live-connected report (no database). Prints the port as its first line and writes
<LocalApplicationData>/Microsoft/Power BI Desktop/AnalysisServicesWorkspaces/AnalysisServicesWorkspace_<id>/Data
with msmdsrv.port.txt (UTF-16 LE) and pbix.path.txt (the file's full path); removes it on exit.
HTTP on 127.0.0.1, spoken by stubs/AnalysisServices: GET /databases -> [database TMSL without rows];
PUT /databases/<id> <- TMSL, replaces the model in memory; POST /query <- {"catalog", "query"} ->
{"columns": [[name, type]], "rows": [[...]]} or 400 {"error"}. Queries: select <*|expressions [as alias]>
from $system.<rowset> [where c op v [and|or ...]] [order by c [desc], ...] (a named column keeps the name as
written); evaluate('<table>') (columns named Table[Column] as the engine names them).
"""
import datetime, json, os, re, shutil, signal, sys, threading, uuid, zipfile
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

LOCK = threading.Lock()
DB = None      # the database (TMSL dict) or None
DATA = {}      # table name (lower case) -> rows
KIDS = ('expressions dataSources tables columns partitions measures hierarchies levels variations relationships '
        'roles members tablePermissions perspectives cultures calculationItems annotations').split()
ONE = ('kpi', 'calculationGroup')


def txt(v):
    return '\n'.join(v) if isinstance(v, list) else v


def code(table, v, default):
    return table.get(str(v).lower(), default) if v is not None else default


def enum(names, start=1):
    return {n.lower(): i for i, n in enumerate(names.split(), start)}


DTYPE = dict(enum('automatic string'), int64=6, double=8, datetime=9, decimal=10, boolean=11, binary=17, unknown=19, variant=20)
CTYPE, PTYPE = enum('data calculated rowNumber calculatedTableColumn'), enum('query calculated none m entity policyRange calculationGroup')
MODE, CROSS, CARD = enum('import directQuery default push dual', 0), enum('oneDirection bothDirections automatic'), enum('none one many', 0)
SEC, JOIN, PERM = enum('oneDirection bothDirections none'), enum('dateAndTime datePartOnly'), enum('none read readRefresh refresh administrator')
OTYPE = dict(enum('model dataSources tables columns attributeHierarchies partitions relationships measures hierarchies levels'),
             roles=34, tablepermissions=36, expressions=41)
# TMSCHEMA columns that hold an enumeration: its codes and the default.
ENUMS = {'CrossFilteringBehavior': (CROSS, 1), 'JoinOnDateBehavior': (JOIN, 1), 'FromCardinality': (CARD, 2), 'ToCardinality': (CARD, 1),
         'SecurityFilteringBehavior': (SEC, 1), 'ModelPermission': (PERM, 2), 'Mode': (MODE, 2), 'DataType': (DTYPE, 20),
         'DefaultMode': (MODE, 0)}
DBTYPE = {6: 'DBTYPE_I8', 8: 'DBTYPE_R8', 9: 'DBTYPE_DATE', 10: 'DBTYPE_CY', 11: 'DBTYPE_BOOL'}


class Flat:
    """The current model as flat lists of objects, with ids given in document order (the model is 1)."""

    def __init__(self):
        self.db, self.m = DB, (DB or {}).get('model', {})
        self.ids, self.parent, self.kind, self.order = {}, {}, {}, []
        self.when = datetime.datetime.fromisoformat(DB['lastSchemaUpdate']) if DB else None
        if DB:
            self.m.setdefault('name', 'Model')
            self.walk(self.m, None, 'model')
        self.tables = self.all('tables')

    def walk(self, o, parent, kind):
        self.ids[id(o)], self.parent[id(o)], self.kind[id(o)] = len(self.order) + 1, parent, kind
        self.order.append(o)
        for k in ONE:
            if isinstance(o.get(k), dict):
                self.walk(o[k], o, k + 's')
        for k in KIDS:
            for c in o.get(k) if isinstance(o.get(k), list) else []:
                self.walk(c, o, k)

    def all(self, kind):
        return [o for o in self.order if self.kind[id(o)] == kind]

    def id(self, o):
        return self.ids.get(id(o)) if o is not None else None

    def up(self, o):
        return self.id(self.parent.get(id(o)))

    def time(self, o):
        return datetime.datetime.fromisoformat(o['modifiedTime'][:19]) if isinstance(o.get('modifiedTime'), str) else self.when

    def table(self, name):
        return next((t for t in self.tables if t['name'].lower() == (name or '').lower()), None)

    def col(self, t, name):
        return next((c for c in (t or {}).get('columns', []) if c['name'].lower() == (name or '').lower()), None)

    def measure(self, t, name):
        return next((m for m in (t or {}).get('measures', []) if m['name'].lower() == name.lower()), None)

    def rows(self, t):
        names = [c['name'] for c in t.get('columns', [])]
        return [r if isinstance(r, dict) else dict(zip(names, r)) for r in DATA.get(t['name'].lower(), [])]

    def calc_source(self, t):
        p = (t.get('partitions') or [{}])[0]
        return txt(p.get('source', {}).get('expression')) if p.get('source', {}).get('type') == 'calculated' else None

    def expr_source(self, p):
        src = p.get('source', {})
        m = re.match(r'^\s*(?:let\s+Source\s*=\s*)?(#"(?:[^"]|"")*"|[\w.]+)(?:\s+in\s+Source)?\s*$', txt(src.get('expression')) or '')
        if src.get('type') == 'm' and m:
            name = m.group(1)[2:-1].replace('""', '"') if m.group(1).startswith('#') else m.group(1)
            return next((self.id(e) for e in self.m.get('expressions', []) if e['name'] == name), None)

    def ref_type(self, t, c):
        if c is None:
            return 'CALC_TABLE' if self.calc_source(t) is not None else 'TABLE'
        return 'CALC_COLUMN' if c.get('type') == 'calculated' else 'MEASURE' if any(c is m for m in t.get('measures', [])) else 'COLUMN'

    def deps(self):
        """DISCOVER_CALC_DEPENDENCY: references found in measure, calculated column and calculated table expressions."""
        out = []
        objs = [('MEASURE', t, m, m.get('expression')) for t in self.tables for m in t.get('measures', [])]
        objs += [('CALC_COLUMN', t, c, c.get('expression')) for t in self.tables for c in t.get('columns', []) if c.get('type') == 'calculated']
        objs += [('CALC_TABLE', t, None, self.calc_source(t)) for t in self.tables if self.calc_source(t) is not None]
        for kind, t, o, expr in objs:
            expr = txt(expr) or ''
            clean = re.sub(r'"(?:[^"]|"")*"|//[^\n]*|--[^\n]*|/\*.*?\*/', '""', expr, flags=re.S)
            found = []
            for q, bare, name in re.findall(r"(?:'((?:[^']|'')+)'|([A-Za-z_][\w.]*))?\[([^\]]+)\]", clean):
                tname = (q.replace("''", "'") or bare)
                if tname:
                    rt = self.table(tname)
                else:
                    rt = next((x for x in self.tables if self.measure(x, name)), None)
                    rt = rt or (t if self.col(t, name) else next((x for x in self.tables if self.col(x, name)), None))
                target = self.measure(rt, name) or self.col(rt, name)
                if target is not None:
                    found.append((rt, target))
            rest = re.sub(r"(?:'(?:[^']|'')+'|[A-Za-z_][\w.]*)?\[[^\]]*\]", ' ', clean)
            for q, bare in re.findall(r"(?:'((?:[^']|'')+)'|\b([A-Za-z_]\w*)\b)(?!\s*\()", rest):
                rt = self.table(q.replace("''", "'") or bare)
                if rt is not None:
                    found.append((rt, None))
            seen = set()
            for rt, target in found:
                key = (id(rt), id(target))
                if key not in seen and not (rt is t and target is o):
                    seen.add(key)
                    ref = target if target is not None else rt
                    out.append((self.db['name'], kind, t['name'], (o or t)['name'], expr, self.ref_type(rt, target), rt['name'],
                                ref['name'], txt(ref.get('expression')) if target is not None else self.calc_source(rt)))
        return out

    def dictionary(self, t, c):
        vals = {v for v in (r.get(c['name']) for r in self.rows(t)) if v is not None}
        return len(vals), sum(len(v.encode('utf-16-le')) + 8 if isinstance(v, str) else 8 for v in vals)


def sid(f, t, c=None):
    return '%s (%d)' % ((c or t)['name'], f.id(c or t))


def prop(f, o, c):
    """A TMSCHEMA column read from the object's TMSL property of the same name (ID, parent ID, times, state)."""
    if c in ('ID', 'ModelID'):
        return f.id(o) if c == 'ID' else 1
    if c.endswith('ID') or c.endswith('Time'):
        return f.up(o) if c.endswith('ID') else f.time(o)
    v = 1 if c == 'State' else o.get(c[0].lower() + c[1:])
    return code(*ENUMS[c][:1], v, ENUMS[c][1]) if c in ENUMS else bool(v) if c.startswith('Is') else txt(v)


def tm(kind, cols, **special):
    """A TMSCHEMA rowset: one row per object of a kind; special columns are functions of (Flat, object)."""
    return cols, lambda f: [[special[c](f, o) if c in special else prop(f, o, c) for c in cols.split()] for o in f.all(kind)]


def ends(side):
    """The table and column ids of one end of a relationship."""
    return {side.title() + 'TableID': lambda f, o: f.id(f.table(o[side + 'Table'])),
            side.title() + 'ColumnID': lambda f, o: f.id(f.col(f.table(o[side + 'Table']), o[side + 'Column']))}


def storage(f, cols):
    """Rows of the storage rowsets: one per column of each table, with its dictionary (distinct values) and rows."""
    return [[f.db['name'], 'Model', t['name'], t['name'], sid(f, t)] + cols(t, c, f.dictionary(t, c), len(f.rows(t)))
            for t in f.tables for c in t.get('columns', [])]


# Rowsets: name -> (columns, function of Flat giving rows). Codes are the engine's numeric enum values.
ROWSETS = {
    'DBSCHEMA_CATALOGS': ('CATALOG_NAME DESCRIPTION ROLES DATE_MODIFIED COMPATIBILITY_LEVEL DATABASE_ID', lambda f: [
        (f.db['name'], f.db.get('description', ''), ','.join(r['name'] for r in f.all('roles')), f.when,
         f.db.get('compatibilityLevel'), f.db['id'])] if f.db else []),
    'DISCOVER_CALC_DEPENDENCY': ('DATABASE_NAME OBJECT_TYPE TABLE OBJECT EXPRESSION REFERENCED_OBJECT_TYPE REFERENCED_TABLE '
                                 'REFERENCED_OBJECT REFERENCED_EXPRESSION', lambda f: f.deps()),
    'DISCOVER_STORAGE_TABLES': ('DATABASE_NAME CUBE_NAME MEASURE_GROUP_NAME DIMENSION_NAME TABLE_ID ROWS_COUNT', lambda f: [
        (f.db['name'], 'Model', t['name'], t['name'], sid(f, t), len(f.rows(t))) for t in f.tables] + [
        r[:4] + ['H$%s$%s' % (r[4], r[5]), r[6]] for r in storage(f, lambda t, c, d, n: [sid(f, t, c), d[0]])]),
    'DISCOVER_STORAGE_TABLE_COLUMNS': ('DATABASE_NAME CUBE_NAME MEASURE_GROUP_NAME DIMENSION_NAME TABLE_ID ATTRIBUTE_NAME COLUMN_ID '
                                       'COLUMN_TYPE DATATYPE DICTIONARY_SIZE', lambda f: storage(f, lambda t, c, d, n: [
        c['name'], sid(f, t, c), 'BASIC_DATA', DBTYPE.get(code(DTYPE, c.get('dataType'), 2), 'DBTYPE_WSTR'), d[1]])),
    'DISCOVER_STORAGE_TABLE_COLUMN_SEGMENTS': ('DATABASE_NAME CUBE_NAME MEASURE_GROUP_NAME DIMENSION_NAME TABLE_ID COLUMN_ID '
                                               'SEGMENT_NUMBER RECORDS_COUNT BITS_COUNT USED_SIZE', lambda f: storage(
        f, lambda t, c, d, n: [sid(f, t, c), 0, n, d[0].bit_length(), (n * d[0].bit_length() + 7) // 8])),
    'TMSCHEMA_ANNOTATIONS': tm('annotations', 'ID ObjectID ObjectType Name Value ModifiedTime',
                               ObjectType=lambda f, o: code(OTYPE, f.kind[id(f.parent[id(o)])], 0)),
    'TMSCHEMA_CALCULATION_GROUPS': tm('calculationGroups', 'ID TableID Description Precedence ModifiedTime'),
    'TMSCHEMA_CALCULATION_ITEMS': tm('calculationItems', 'ID CalculationGroupID Name State Description Expression Ordinal ModifiedTime'),
    'TMSCHEMA_COLUMNS': tm('columns', 'ID TableID ExplicitName ExplicitDataType DataCategory Description IsHidden State IsKey Type '
                           'SourceColumn Expression FormatString SortByColumnID DisplayFolder ModifiedTime',
                           ExplicitName=lambda f, o: o['name'], ExplicitDataType=lambda f, o: code(DTYPE, o.get('dataType'), 19),
                           Type=lambda f, o: code(CTYPE, o.get('type'), 1),
                           SortByColumnID=lambda f, o: f.id(f.col(f.parent[id(o)], o.get('sortByColumn')))),
    'TMSCHEMA_CULTURES': tm('cultures', 'ID ModelID Name ModifiedTime'),
    'TMSCHEMA_DATA_SOURCES': tm('dataSources', 'ID ModelID Name Description Type ConnectionString ConnectionDetails ModifiedTime',
                                Type=lambda f, o: 2 if o.get('type') == 'structured' else 1,
                                ConnectionDetails=lambda f, o: json.dumps(o['connectionDetails']) if 'connectionDetails' in o else None),
    'TMSCHEMA_EXPRESSIONS': tm('expressions', 'ID ModelID Name Description Kind Expression ModifiedTime', Kind=lambda f, o: 0),
    'TMSCHEMA_HIERARCHIES': tm('hierarchies', 'ID TableID Name Description IsHidden State DisplayFolder ModifiedTime'),
    'TMSCHEMA_KPIS': tm('kpis', 'ID MeasureID Description TargetExpression TargetFormatString StatusGraphic StatusExpression '
                        'TrendGraphic TrendExpression ModifiedTime'),
    'TMSCHEMA_LEVELS': tm('levels', 'ID HierarchyID Ordinal Name Description ColumnID ModifiedTime',
                          ColumnID=lambda f, o: f.id(f.col(f.parent[id(f.parent[id(o)])], o.get('column')))),
    'TMSCHEMA_MEASURES': tm('measures', 'ID TableID Name Description DataType Expression FormatString IsHidden State ModifiedTime '
                            'StructureModifiedTime KPIID IsSimpleMeasure ErrorMessage DisplayFolder DataCategory',
                            KPIID=lambda f, o: f.id(o.get('kpi'))),
    'TMSCHEMA_MODEL': tm('model', 'ID Name Description DefaultMode Culture Collation ModifiedTime StructureModifiedTime'),
    'TMSCHEMA_PARTITIONS': tm('partitions', 'ID TableID Name Description DataSourceID QueryDefinition State Type Mode ModifiedTime '
                              'RefreshedTime ErrorMessage ExpressionSourceID', DataSourceID=lambda f, o: None,
                              QueryDefinition=lambda f, o: txt(next((s[k] for s in [o.get('source', {})] for k in
                                                                     ('expression', 'query', 'entityName') if k in s), None)),
                              Type=lambda f, o: code(PTYPE, o.get('source', {}).get('type'), 1),
                              ExpressionSourceID=lambda f, o: f.expr_source(o)),
    'TMSCHEMA_PERSPECTIVES': tm('perspectives', 'ID ModelID Name Description ModifiedTime'),
    'TMSCHEMA_RELATIONSHIPS': tm('relationships', 'ID ModelID Name IsActive Type CrossFilteringBehavior JoinOnDateBehavior '
                                 'RelyOnReferentialIntegrity FromTableID FromColumnID FromCardinality ToTableID ToColumnID '
                                 'ToCardinality State SecurityFilteringBehavior ModifiedTime',
                                 IsActive=lambda f, o: o.get('isActive', True), Type=lambda f, o: 1,
                                 RelyOnReferentialIntegrity=lambda f, o: bool(o.get('relyOnReferentialIntegrity')), **ends('from'), **ends('to')),
    'TMSCHEMA_ROLE_MEMBERSHIPS': tm('members', 'ID RoleID MemberName MemberID IdentityProvider ModifiedTime',
                                    MemberID=lambda f, o: o.get('memberId')),
    'TMSCHEMA_ROLES': tm('roles', 'ID ModelID Name Description ModelPermission ModifiedTime'),
    'TMSCHEMA_TABLE_PERMISSIONS': tm('tablePermissions', 'ID RoleID TableID FilterExpression ModifiedTime State ErrorMessage',
                                     TableID=lambda f, o: f.id(f.table(o['name']))),
    'TMSCHEMA_TABLES': tm('tables', 'ID ModelID Name DataCategory Description IsHidden ModifiedTime StructureModifiedTime IsPrivate'),
    'TMSCHEMA_VARIATIONS': tm('variations', 'ID ColumnID Name Description RelationshipID IsDefault ModifiedTime',
                              RelationshipID=lambda f, o: next((f.id(r) for r in f.all('relationships') if r['name'] == o.get('relationship')), None)),
}

TOKEN = re.compile(r"\s*(?:\[([^\]]*)\]|'((?:[^']|'')*)'|(\d+(?:\.\d+)?)|([$\w][\w$.]*)|(<>|!=|>=|<=|[-+*/(),=<>]))")


class Query:
    """A DMV query: select <items> from $system.<rowset> [where ...] [order by ...]."""

    def __init__(self, text):
        self.toks, pos, text = [], 0, text.strip().rstrip(';').strip()
        while pos < len(text):
            m = TOKEN.match(text, pos)
            if not m:
                raise ValueError('Query (1, %d) syntax error near %r.' % (pos + 1, text[pos:pos + 20]))
            kind = m.lastindex
            self.toks.append((kind, m.group(kind).replace("''", "'") if kind == 2 else m.group(kind)))
            pos = m.end()
        self.i = 0

    def peek(self, word=None):
        t = self.toks[self.i] if self.i < len(self.toks) else (0, '')
        return t if word is None else (t[0] in (4, 5) and t[1].lower() == word)

    def take(self, word=None):
        if word and not self.peek(word):
            raise ValueError('Query: expected %s near %r.' % (word.upper(), self.peek()[1]))
        if self.i >= len(self.toks):
            raise ValueError('Query: unexpected end of the statement.')
        self.i += 1
        return self.toks[self.i - 1]

    def run(self, f):
        self.i = next((i for i, t in enumerate(self.toks) if t[0] == 4 and t[1].lower() == 'from'), len(self.toks))
        self.take('from')
        name = self.take()[1]
        name = (self.take()[1] if name.lower() in ('$system', '$system.') else name.split('.')[-1]).upper()
        if name not in ROWSETS:
            raise ValueError("Either the table '%s' does not exist, or it is not a schema rowset." % name)
        cols, rowfn = ROWSETS[name]
        self.cols, end, self.i = cols.split(), self.i, 0
        self.take('select')
        items = []
        while not self.peek('from'):
            if self.peek('*'):
                self.take()
                items.append('*')
            else:
                start, e = self.i, self.expr()
                alias = self.take()[1] if self.peek('as') and self.take() else None
                items.append((alias, e, self.toks[start] if self.i - start == 1 and self.toks[start][0] in (1, 4) else None))
            if self.peek(','):
                self.take()
        self.i = end
        where = self.cond() if self.peek('where') and self.take() else (lambda r: True)
        order = []
        if self.peek('order') and self.take() and self.take('by'):
            while self.peek()[0]:
                key, desc = self.take()[1].lower(), bool(self.peek('desc') and self.take())
                for word in ('asc', ','):
                    if self.peek(word):
                        self.take()
                order.append((key, desc))
        if self.peek()[0]:
            raise ValueError('Query: unexpected %r.' % self.peek()[1])
        out, n = [], 0
        for item in items:
            if item == '*':
                out += [(c, (lambda r, k=c.lower(): r[k])) for c in self.cols]
            else:
                n += 1
                alias, e, single = item
                out.append((alias or (single[1] if single else 'EXPR%d' % n), e))  # a column keeps the name as written
        src = [dict(zip([c.lower() for c in self.cols], r)) for r in rowfn(f)]
        res = [(r, [e(r) for _, e in out]) for r in src if where(r)]
        names = [o[0].lower() for o in out]
        for key, desc in reversed(order):
            idx = names.index(key) if key in names else None
            if idx is None:
                self.column(key)
            val = (lambda x: x[1][idx]) if idx is not None else (lambda x: x[0][key])
            res.sort(key=lambda x: (val(x) is not None, str(val(x)).lower() if isinstance(val(x), str) else val(x) or 0), reverse=desc)
        return [o[0] for o in out], [r for _, r in res]

    def column(self, name):
        for c in self.cols:
            if c.lower() == name.lower():
                return c
        raise ValueError("Query: column '%s' was not found in the rowset." % name)

    def cond(self, ops=('or', 'and')):
        """Conditions joined by OR, of conditions joined by AND, of comparisons."""
        part = (lambda: self.cond(ops[1:])) if len(ops) > 1 else self.compare
        parts = [part()]
        while self.peek(ops[0]) and self.take():
            parts.append(part())
        join = any if ops[0] == 'or' else all
        return lambda r: join(p(r) for p in parts)

    def compare(self):
        a, op, b = self.expr(), self.take()[1], self.expr()

        def test(r):
            x, y = a(r), b(r)
            if x is None or y is None:
                return False
            if isinstance(x, str) or isinstance(y, str):
                x, y = str(x).lower(), str(y).lower()
            return {'=': x == y, '<>': x != y, '!=': x != y, '>': x > y, '<': x < y, '>=': x >= y, '<=': x <= y}[op]
        return test

    def expr(self, ops='+-'):
        """Arithmetic: + and - of * and / of factors; null (or division by zero) gives null."""
        part = (lambda: self.expr('*/')) if ops == '+-' else self.factor
        e = part()
        while self.peek(ops[0]) or self.peek(ops[1]):
            op, a, b = self.take()[1], e, part()
            e = lambda r, a=a, b=b, op=op: arith(op, a(r), b(r))
        return e

    def factor(self):
        kind, v = self.take()
        if v == '(' and kind == 5:
            e = self.expr()
            self.take(')')
            return e
        if v == '-' and kind == 5:
            e = self.factor()
            return lambda r: None if e(r) is None else -e(r)
        if kind == 2:
            return lambda r: v
        if kind == 3:
            n = float(v) if '.' in v else int(v)
            return lambda r: n
        if kind == 4 and v.lower() in ('true', 'false', 'null'):
            return lambda r: {'true': True, 'false': False}.get(v.lower())
        key = self.column(v).lower()
        return lambda r: r[key]


def arith(op, x, y):
    if x is None or y is None or (op == '/' and not y):
        return None
    return x + y if op == '+' else x - y if op == '-' else x * y if op == '*' else x / y


def evaluate(f, name):
    t = f.table(name)
    if t is None:
        raise ValueError("Query (1, 10) Cannot find table '%s'." % name)
    cols = [c for c in t.get('columns', []) if c.get('type') != 'rowNumber']
    types = {6: 'int64', 8: 'double', 9: 'datetime', 10: 'decimal', 11: 'boolean'}
    return ([('%s[%s]' % (t['name'], c['name']), types.get(code(DTYPE, c.get('dataType'), 2), 'string')) for c in cols],
            [[r.get(c['name']) for c in cols] for r in f.rows(t)])


def kind_of(values):
    v = next((x for x in values if x is not None), '')
    return ('boolean' if isinstance(v, bool) else 'int64' if isinstance(v, int) else 'double' if isinstance(v, float)
            else 'datetime' if isinstance(v, datetime.datetime) else 'string')


def query(catalog, text):
    with LOCK:
        if catalog and (DB is None or catalog not in (DB['name'], DB['id'])):
            raise ValueError("The database '%s' does not exist or you do not have access to it." % catalog)
        f = Flat()
        m = re.match(r"^\s*evaluate\s*\(?\s*(?:'((?:[^']|'')*)'|(\w+))\s*\)?\s*;?\s*$", text, re.I)
        if m:
            if DB is None:
                raise ValueError('There is no database to query.')
            cols, rows = evaluate(f, (m.group(1) or '').replace("''", "'") or m.group(2))
        else:
            names, rows = Query(text).run(f)
            cols = [(n, kind_of(r[i] for r in rows)) for i, n in enumerate(names)]
        return {'columns': cols, 'rows': rows}


def stamp(db):
    db['lastUpdate'] = db['lastSchemaUpdate'] = datetime.datetime.now().replace(microsecond=0).isoformat()
    return db


class Handler(BaseHTTPRequestHandler):
    def send(self, code, body):
        data = json.dumps(body, default=lambda o: o.isoformat()).encode('utf-8')
        self.send_response(code)
        self.send_header('Content-Type', 'application/json; charset=utf-8')
        self.send_header('Content-Length', str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def body(self):
        return json.loads(self.rfile.read(int(self.headers.get('Content-Length') or 0)).decode('utf-8'))

    def do_GET(self):
        if self.path.rstrip('/') != '/databases':
            return self.send(404, {'error': 'Not found.'})
        with LOCK:
            self.send(200, [DB] if DB else [])

    def do_PUT(self):
        global DB
        with LOCK:
            if DB is None or not self.path.startswith('/databases/') or self.path.split('/')[2] != DB['id']:
                return self.send(404, {'error': 'The database does not exist.'})
            try:
                db = self.body()
                assert isinstance(db.get('model', {}).get('tables', []), list)
            except (ValueError, AssertionError, AttributeError):
                return self.send(400, {'error': 'The model is not valid TMSL.'})
            db['name'], db['id'] = DB['name'], DB['id']
            DB = stamp(db)
        self.send(200, {'saved': True})

    def do_POST(self):
        if self.path != '/query':
            return self.send(404, {'error': 'Not found.'})
        try:
            req = self.body()
            self.send(200, query(req.get('catalog'), req.get('query') or ''))
        except Exception as e:
            self.send(400, {'error': str(e) or 'Query error.'})

    def log_message(self, *args):
        pass


def main():
    global DB
    if len(sys.argv) != 2:
        sys.exit('usage: desktop.py <file.pbix>')
    path = os.path.abspath(sys.argv[1])
    with zipfile.ZipFile(path) as z:
        if 'DataModelSchema' in z.namelist():
            DB = json.loads(z.read('DataModelSchema').decode('utf-16-le').lstrip('\ufeff'))
            DB['name'] = DB['id'] = str(uuid.uuid4())
            for t in DB.setdefault('model', {}).setdefault('tables', []):
                DATA[t['name'].lower()] = t.pop('rows', [])
            stamp(DB)
    server = ThreadingHTTPServer(('127.0.0.1', 0), Handler)
    port = server.server_address[1]
    local = os.environ.get('XDG_DATA_HOME') or os.path.join(os.path.expanduser('~'), '.local', 'share')
    work = os.path.join(local, 'Microsoft', 'Power BI Desktop', 'AnalysisServicesWorkspaces',
                        'AnalysisServicesWorkspace_' + uuid.uuid4().hex)
    os.makedirs(os.path.join(work, 'Data'))
    try:
        with open(os.path.join(work, 'Data', 'msmdsrv.port.txt'), 'wb') as fh:
            fh.write(str(port).encode('utf-16-le'))
        with open(os.path.join(work, 'Data', 'pbix.path.txt'), 'w', encoding='utf-8') as fh:
            fh.write(path)
        for sig in (signal.SIGTERM, signal.SIGINT):
            signal.signal(sig, lambda *a: sys.exit(0))
        print(port, flush=True)
        server.serve_forever()
    finally:
        shutil.rmtree(work, ignore_errors=True)


if __name__ == '__main__':
    main()
