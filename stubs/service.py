#!/usr/bin/env python3
"""Stand-in for the Power BI service REST API (https://api.powerbi.com/v1.0/myorg/...).

Serves workspaces, members, reports (.pbix made at start), datasets, dataflows (model.json),
dashboards, apps, features, gateways with data sources and audit events from service_data.json
(see its _note). Every request needs a bearer token; the caller's account is read from it (the
sign-in stand-in gives base64 of "account|random"; any other token is taken as the account).
Imports, membership changes and the audit events of these actions are kept in memory.
Usage: service.py [--port N] [--data FILE]; prints the port as its first line.
"""
import argparse, base64, datetime, io, json, os, re, threading, uuid, zipfile
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlsplit, parse_qs, unquote

LOCK = threading.Lock()
PAGE = 2  # audit events a page
ORG = '6f1f9a3e-0d52-4c8e-9a3b-2d7c1e0b5a11'


def uid(*parts):
    return str(uuid.uuid5(uuid.NAMESPACE_URL, 'pbi/' + '/'.join(parts)))


def layout(pages):
    """Report/Layout JSON of a report: pages of visuals 'type:Table.Column,...'."""
    sections = []
    for n, page in enumerate(pages):
        containers = []
        for i, spec in enumerate(page[1:]):
            vtype, _, fields = spec.partition(':')
            fields = [f for f in fields.split(',') if f]
            tables = sorted({f.split('.')[0] for f in fields})
            alias = {t: 't%d' % k for k, t in enumerate(tables)}
            query = {'Version': 2, 'From': [{'Name': alias[t], 'Entity': t, 'Type': 0} for t in tables],
                     'Select': [{'Column': {'Expression': {'SourceRef': {'Source': alias[f.split('.')[0]]}},
                                            'Property': f.split('.', 1)[1]}, 'Name': f} for f in fields]}
            pos = {'x': 20 + 420 * (i % 3), 'y': 20 + 300 * (i // 3), 'z': i, 'width': 400, 'height': 280}
            config = {'name': uid('v', page[0], str(i))[:20].replace('-', ''), 'layouts': [{'id': 0, 'position': pos}],
                      'singleVisual': {'visualType': vtype, 'projections': {'Values': [{'queryRef': f} for f in fields]},
                                       'prototypeQuery': query}}
            containers.append(dict(pos, config=json.dumps(config), filters='[]'))
        sections.append({'id': n, 'name': 'ReportSection%d' % n, 'displayName': page[0], 'ordinal': n,
                         'visualContainers': containers, 'config': '{}', 'filters': '[]',
                         'displayOption': 1, 'width': 1280, 'height': 720})
    return {'id': 0, 'sections': sections, 'config': json.dumps({'version': '5.43', 'modelExtensions': []}),
            'layoutOptimization': 0}


def pbix(pages):
    buf = io.BytesIO()
    with zipfile.ZipFile(buf, 'w', zipfile.ZIP_DEFLATED) as z:
        z.writestr('Version', '1.28'.encode('utf-16-le'))
        z.writestr('[Content_Types].xml', '<?xml version="1.0" encoding="utf-8"?><Types xmlns="http://schemas.'
                   'openxmlformats.org/package/2006/content-types"><Default Extension="json" ContentType="" /></Types>')
        z.writestr('Report/Layout', json.dumps(layout(pages)).encode('utf-16-le'))
    return buf.getvalue()


def model_json(name, description, entities):
    return json.dumps({'name': name, 'description': description, 'version': '1.0', 'culture': 'en-US',
                       'entities': [{'$type': 'LocalEntity', 'name': e, 'attributes':
                                     [{'name': a, 'dataType': 'string'} for a in cols]}
                                    for e, cols in entities.items()]}, indent=2).encode()


def load(path):
    """The in-memory state built from the data file."""
    d = json.load(open(path, encoding='utf-8'))
    groups = []
    for g in d['groups']:
        gid = uid('g', g['name'])
        ds = [dict(x, id=uid('d', g['name'], x['name'])) for x in g['datasets']]
        reports = [{'id': uid('r', g['name'], r['name']), 'name': r['name'],
                    'datasetId': uid('d', g['name'], r['dataset']), 'file': pbix(r['pages'])} for r in g['reports']]
        flows = [{'objectId': uid('f', g['name'], f['name']), 'name': f['name'], 'description': f['description'],
                  'file': model_json(f['name'], f['description'], f['entities'])} for f in g['dataflows']]
        boards = [dict(b, id=uid('b', g['name'], b['displayName']), isReadOnly=False) for b in g['dashboards']]
        groups.append(dict(g, id=gid, isReadOnly=False, datasets=ds, reports=reports, dataflows=flows,
                           dashboards=boards, users=[dict(u) for u in g['users']]))
    today = datetime.datetime.now(datetime.timezone.utc).date()
    events = []
    for e in d['events']:
        e = dict(e)
        day = today - datetime.timedelta(days=e.pop('ago'))
        events.append(event(e, '%sT%sZ' % (day.isoformat(), e.pop('at'))))
    gateways = [dict({k: v for k, v in w.items() if k != 'datasources'}, id=uid('w', w['name']),
                     datasources=[dict(s, id=uid('s', w['name'], s['datasourceName']), gatewayId=uid('w', w['name']))
                                  for s in w['datasources']]) for w in d['gateways']]
    return {'groups': groups, 'events': events, 'gateways': gateways,
            'apps': [dict(a, id=uid('a', a['name'])) for a in d['apps']], 'features': d['features']}


def event(e, when):
    """An audit record: the fields given plus the ones the service always sets."""
    ws = e.get('WorkSpaceName')
    rec = {'Id': str(uuid.uuid4()), 'RecordType': 20, 'CreationTime': when, 'Operation': e['Activity'],
           'OrganizationId': ORG, 'UserType': 0, 'UserKey': uid('u', e['UserId'].lower()).replace('-', '')[:16].upper(), 'Workload': 'PowerBI'}
    rec.update(e)
    if ws:
        rec.setdefault('WorkspaceId', uid('g', ws))
        for key, kind in (('ReportName', 'r'), ('DatasetName', 'd')):
            if key in e:
                rec.setdefault(key[:-4] + 'Id', uid(kind, ws, e[key]))
    return rec


class Handler(BaseHTTPRequestHandler):
    protocol_version = 'HTTP/1.1'

    def log_message(self, *args):
        pass

    def send(self, status, body=None, ctype='application/json; charset=utf-8'):
        data = body if isinstance(body, bytes) else b'' if body is None else json.dumps(body).encode()
        self.send_response(status)
        self.send_header('Content-Type', ctype)
        self.send_header('Content-Length', str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def error(self, status, code):
        self.send(status, {'error': {'code': code}})

    def account(self):
        auth = self.headers.get('Authorization', '')
        if not auth.startswith('Bearer ') or not auth[7:].strip():
            return None
        token = auth[7:].strip()
        try:
            text = base64.b64decode(token, validate=True).decode('utf-8')
            return text.rsplit('|', 1)[0] if '|' in text else token
        except ValueError:
            return token

    def do_GET(self):
        self.handle_any('GET')

    def do_POST(self):
        self.handle_any('POST')

    def do_DELETE(self):
        self.handle_any('DELETE')

    def handle_any(self, method):
        body = self.rfile.read(int(self.headers.get('Content-Length') or 0))
        url = urlsplit(self.path)
        query = {k: v[0] for k, v in parse_qs(url.query).items()}
        path = url.path.rstrip('/')
        if not path.startswith('/v1.0/myorg/'):
            return self.error(404, 'NotFound')
        acct = self.account()
        if not acct:
            return self.error(401, 'TokenNotFound')
        parts = [unquote(p) for p in path[len('/v1.0/myorg/'):].split('/')]
        with LOCK:
            try:
                self.route(method, parts, query, body, acct)
            except (ValueError, KeyError, AttributeError):
                self.error(400, 'InvalidRequest')

    def log(self, acct, activity, group, item, **extra):
        """Records an action of a caller as an audit event."""
        now = datetime.datetime.now(datetime.timezone.utc).strftime('%Y-%m-%dT%H:%M:%SZ')
        STATE['events'].append(event(dict(extra, Activity=activity, UserId=acct, ClientIP=self.client_address[0],
                                          UserAgent=self.headers.get('User-Agent', ''), WorkSpaceName=group['name'],
                                          WorkspaceId=group['id'], ItemName=item, IsSuccess=True), now))

    def route(self, method, parts, query, body, acct):
        admin = parts[0] == 'admin'
        if admin:
            parts = parts[1:]
        n, head = len(parts), parts[0]
        groups = STATE['groups']
        if method == 'GET' and head == 'activityevents' and admin:
            return self.activity(query)
        if method == 'GET' and n == 1 and head == 'groups':
            if admin:
                if not query.get('$top', '').isdigit():
                    return self.error(400, 'InvalidRequest')
                return self.send(200, {'value': [strip(g) for g in groups[:int(query['$top'])]]})
            return self.send(200, {'value': [strip(g) for g in groups
                                             if g['state'] == 'Active' and g['type'] != 'PersonalGroup'
                                             and right(g, acct)]})
        if method == 'GET' and n == 1 and head in ('apps', 'availableFeatures', 'gateways'):
            if head == 'availableFeatures':
                return self.send(200, {'features': STATE['features']})
            return self.send(200, {'value': [strip(x) for x in STATE[head]]})
        if method == 'GET' and n == 3 and head == 'gateways' and parts[2] == 'datasources':
            gw = find(STATE['gateways'], 'id', parts[1])
            return self.send(200, {'value': gw['datasources']}) if gw else self.error(404, 'GatewayNotFound')
        if head != 'groups' or n < 3:
            return self.error(404, 'NotFound')
        g = find(groups, 'id', parts[1])
        if not g or g['state'] != 'Active' and not admin:
            return self.error(404, 'GroupNotFound')
        kind = parts[2]
        if admin:
            if method == 'POST' and n == 3 and kind == 'users':
                user = json.loads(body or b'{}')
                if not user.get('emailAddress'):
                    return self.error(400, 'InvalidRequest')
                g['users'] = [u for u in g['users'] if u['emailAddress'].lower() != user['emailAddress'].lower()]
                g['users'].append({'emailAddress': user['emailAddress'],
                                   'groupUserAccessRight': user.get('groupUserAccessRight', 'Member')})
                self.log(acct, 'AddGroupMembers', g, user['emailAddress'])
                return self.send(200)
            if method == 'GET' and n == 3 and kind in ('reports', 'datasets', 'dashboards'):
                return self.listing(g, kind)
            return self.error(404, 'NotFound')
        role = right(g, acct)
        if not role:
            return self.error(403, 'PowerBINotAuthorizedException')
        if kind == 'users':
            if method == 'GET' and n == 3:
                users = [dict(u, emailAddress=acct) if u['emailAddress'] == '*' else u for u in g['users']]
                return self.send(200, {'value': list({u['emailAddress'].lower(): u for u in users}.values())})
            if method == 'DELETE' and n == 4:
                if role != 'Admin':
                    return self.error(403, 'PowerBINotAuthorizedException')
                left = [u for u in g['users'] if u['emailAddress'].lower() != parts[3].lower()]
                if len(left) == len(g['users']):
                    return self.error(404, 'UserNotFound')
                g['users'] = left
                self.log(acct, 'DeleteGroupMembers', g, parts[3])
                return self.send(200)
        if kind == 'imports' and method == 'POST' and n == 3:
            return self.post_import(g, query, body, acct)
        if method != 'GET' or kind not in ('reports', 'datasets', 'dataflows', 'dashboards'):
            return self.error(404, 'NotFound')
        items = g[kind]
        if n == 3:
            return self.listing(g, kind)
        item = find(items, 'objectId' if kind == 'dataflows' else 'id', parts[3])
        if not item:
            return self.error(404, 'ItemNotFound')
        if kind == 'datasets' and n == 4:
            return self.send(200, strip(item))
        if kind == 'dataflows' and n == 4:
            return self.send(200, item['file'])
        if kind == 'reports' and n == 5 and parts[4].lower() == 'export':
            self.log(acct, 'ExportReport', g, item['name'], ReportName=item['name'], ReportId=item['id'])
            return self.send(200, item['file'], 'application/zip')
        return self.error(404, 'NotFound')

    def post_import(self, g, query, body, acct):
        """A .pbix adds (or with nameConflict=Overwrite replaces) a report and its dataset; a file
        imported as model.json adds or replaces a dataflow."""
        m = re.search(r'boundary="?([^";]+)', self.headers.get('Content-Type', ''))
        data = None
        for part in body.split(b'--' + m.group(1).encode()) if m else []:
            head, sep, content = part.partition(b'\r\n\r\n')
            if sep and re.search(rb'\bname="?file"?(;|\r|$)', head):
                data = content[:-2] if content.endswith(b'\r\n') else content
        name = query.get('datasetDisplayName')
        if data is None or not name:
            return self.error(400, 'InvalidRequest')
        overwrite = query.get('nameConflict', '').lower() == 'overwrite'
        if name == 'model.json':
            try:
                model = json.loads(data.decode('utf-8-sig'))
            except ValueError:
                return self.error(400, 'InvalidModelJson')
            name = model.get('name') or 'Dataflow'
            old = overwrite and find(g['dataflows'], 'name', name)
            flow = old or {'objectId': str(uuid.uuid4()), 'name': name}
            flow.update(description=model.get('description', ''), file=data)
            if not old:
                g['dataflows'].append(flow)
        else:
            if not zipfile.is_zipfile(io.BytesIO(data)):
                return self.error(400, 'InvalidPbixFile')
            report = overwrite and find(g['reports'], 'name', name)
            if report:
                report['file'] = data
            else:
                dsid = str(uuid.uuid4())
                g['datasets'].append({'id': dsid, 'name': name, 'configuredBy': acct, 'isRefreshable': True,
                                      'isOnPremGatewayRequired': False})
                g['reports'].append({'id': str(uuid.uuid4()), 'name': name, 'datasetId': dsid, 'file': data})
        self.log(acct, 'Import', g, name)
        self.send(202, {'id': str(uuid.uuid4()), 'name': name, 'importState': 'Succeeded'})

    def activity(self, query):
        """The events of one UTC day between startDateTime and endDateTime ('quoted' ISO times),
        PAGE events a page; each further page is asked for with the 'quoted' continuationToken of
        the page before, until lastResultSet."""
        skip = 0
        try:
            if 'continuationToken' in query:
                token = json.loads(base64.urlsafe_b64decode(query['continuationToken'].strip("'")))
                query, skip = token['query'], token['skip']
            start, end = (datetime.datetime.strptime(query[k].strip("'")[:19], '%Y-%m-%dT%H:%M:%S')
                          for k in ('startDateTime', 'endDateTime'))
        except (KeyError, ValueError):
            return self.error(400, 'InvalidRequest')
        if start.date() != end.date() or end < start:
            return self.error(400, 'InvalidRequest')
        found = sorted((e for e in STATE['events']
                        if start <= datetime.datetime.strptime(e['CreationTime'][:19], '%Y-%m-%dT%H:%M:%S') <= end),
                       key=lambda e: e['CreationTime'])
        last = len(found) <= skip + PAGE
        token = None if last else base64.urlsafe_b64encode(json.dumps(
            {'query': {k: query[k] for k in ('startDateTime', 'endDateTime')}, 'skip': skip + PAGE}).encode()).decode()
        self.send(200, {'activityEventEntities': found[skip:skip + PAGE],
                        'continuationUri': None, 'continuationToken': token, 'lastResultSet': last})

    def listing(self, g, kind):
        items = [strip(x) for x in g[kind]]
        if kind == 'dashboards':
            for x in items:
                x['embedUrl'] = 'http://%s/dashboardEmbed?dashboardId=%s&groupId=%s' % (
                    self.headers.get('Host', '127.0.0.1'), x['id'], g['id'])
        self.send(200, {'value': items})


def strip(item):
    """An item as the API shows it: without its file, its members or its contents."""
    return {k: v for k, v in item.items()
            if k not in ('file', 'users', 'reports', 'datasets', 'dataflows', 'dashboards', 'datasources')}


def right(group, acct):
    """The caller's access right in a group, or None."""
    rights = {u['emailAddress'].lower(): u['groupUserAccessRight'] for u in group['users']}
    return rights.get(acct.lower(), rights.get('*'))


def find(items, key, value):
    return next((x for x in items if x.get(key) == value), None)


if __name__ == '__main__':
    ap = argparse.ArgumentParser()
    ap.add_argument('--port', type=int, default=0)
    ap.add_argument('--data', default=os.path.join(os.path.dirname(os.path.abspath(__file__)), 'service_data.json'))
    args = ap.parse_args()
    STATE = load(args.data)
    server = ThreadingHTTPServer(('127.0.0.1', args.port), Handler)
    print(server.server_address[1], flush=True)
    try:
        server.serve_forever()
    except KeyboardInterrupt:
        pass
