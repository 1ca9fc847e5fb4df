#!/usr/bin/env python3
"""Stand-in for a Trac server with its XML-RPC plug-in, which no registry here serves.

Answers POST to any path ending in /login/xmlrpc behind HTTP Basic authentication and keeps its
tickets, with their comments, in a JSON file:
    python3 trac.py TICKETS.json USER:PASSWORD [USER:PASSWORD ...] [--port 8000]
"""
import argparse, base64, json, os, time
from xmlrpc.client import DateTime, Fault
from xmlrpc.server import SimpleXMLRPCRequestHandler, SimpleXMLRPCServer

FIELDS = [
    {'name': 'summary', 'type': 'text', 'label': 'Summary'},
    {'name': 'reporter', 'type': 'text', 'label': 'Reporter'},
    {'name': 'owner', 'type': 'text', 'label': 'Owner'},
    {'name': 'description', 'type': 'textarea', 'label': 'Description'},
    {'name': 'type', 'type': 'select', 'label': 'Type', 'value': 'defect', 'options': ['defect', 'enhancement', 'task']},
    {'name': 'status', 'type': 'radio', 'label': 'Status', 'value': 'new', 'options': ['new', 'assigned', 'accepted', 'reopened', 'closed']},
    {'name': 'priority', 'type': 'select', 'label': 'Priority', 'value': 'major', 'options': ['blocker', 'critical', 'major', 'minor', 'trivial']},
    {'name': 'milestone', 'type': 'select', 'label': 'Milestone', 'value': '', 'options': ['milestone1', 'milestone2']},
    {'name': 'component', 'type': 'select', 'label': 'Component', 'value': 'component1', 'options': ['component1', 'component2']},
    {'name': 'version', 'type': 'select', 'label': 'Version', 'value': '', 'options': ['1.0', '2.0']},
    {'name': 'resolution', 'type': 'radio', 'label': 'Resolution', 'options': ['fixed', 'invalid', 'wontfix', 'duplicate', 'worksforme']},
    {'name': 'keywords', 'type': 'text', 'label': 'Keywords'},
    {'name': 'cc', 'type': 'text', 'label': 'Cc'},
    {'name': 'due_assign', 'type': 'text', 'label': 'Due assign', 'value': ''},
    {'name': 'due_close', 'type': 'text', 'label': 'Due close', 'value': ''},
]


class Trac:
    def __init__(self, path):
        self.path = path
        self.tickets = json.load(open(path)) if os.path.exists(path) else {}

    def _save(self):
        with open(self.path + '.tmp', 'w') as f:
            json.dump(self.tickets, f, ensure_ascii=False, indent=1)
        os.replace(self.path + '.tmp', self.path)

    def _ticket(self, id):
        if str(id) not in self.tickets:
            raise Fault(404, 'Ticket %s does not exist.' % id)
        return self.tickets[str(id)]

    def getTicketFields(self):
        return FIELDS

    def query(self, qstr='status!=closed'):
        conditions = [c.split('!=') + ['!='] if '!=' in c else c.split('=') + ['='] for c in qstr.split('&') if c]
        return [int(id) for id, t in sorted(self.tickets.items(), key=lambda item: int(item[0]))
                if all((t['attributes'].get(f, '') == v) == (op == '=') for f, v, op in conditions)]

    def get(self, id):
        t = self._ticket(id)
        return [int(id), DateTime(t['time']), DateTime(t['changetime']), t['attributes']]

    def create(self, summary, description, attributes={}, notify=False):
        id = max(map(int, self.tickets), default=0) + 1
        now = time.strftime('%Y%m%dT%H:%M:%S', time.gmtime())
        values = {f['name']: f.get('value', '') for f in FIELDS}
        values.update(attributes, summary=summary, description=description)
        values['status'] = values['status'] or 'new'
        self.tickets[str(id)] = {'time': now, 'changetime': now, 'attributes': values, 'comments': []}
        self._save()
        return id

    def update(self, id, comment, attributes={}, notify=False):
        t = self._ticket(id)
        t['attributes'].update(attributes)
        t['changetime'] = time.strftime('%Y%m%dT%H:%M:%S', time.gmtime())
        t['comments'].append({'comment': comment, 'changes': attributes})
        self._save()
        return self.get(id)


class Handler(SimpleXMLRPCRequestHandler):
    def is_rpc_path_valid(self):
        return self.path.endswith('/login/xmlrpc')

    def do_POST(self):
        sent = self.headers.get('Authorization', '')
        if not sent.startswith('Basic ') or base64.b64decode(sent[6:]).decode() not in self.server.users:
            self.send_response(401)
            self.send_header('WWW-Authenticate', 'Basic realm="trac"')
            self.send_header('Content-Length', '0')
            self.end_headers()
            return
        super().do_POST()


if __name__ == '__main__':
    parser = argparse.ArgumentParser()
    parser.add_argument('tickets')
    parser.add_argument('users', nargs='+')
    parser.add_argument('--port', type=int, default=8000)
    args = parser.parse_args()
    server = SimpleXMLRPCServer(('127.0.0.1', args.port), Handler, logRequests=False, allow_none=True)
    server.users = set(args.users)
    trac = Trac(args.tickets)
    for name in ('getTicketFields', 'query', 'get', 'create', 'update'):
        server.register_function(getattr(trac, name), 'ticket.' + name)
    server.serve_forever()
