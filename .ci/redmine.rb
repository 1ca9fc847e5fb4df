# Sets up the Redmine that the tests and the example post to; safe to run again.
Setting.mail_handler_api_enabled = '1'
Setting.mail_handler_api_key = 'testkey'
Setting.rest_api_enabled = '1'
user = User.find_by_login('reporter') || User.new(firstname: 'Test', lastname: 'Reporter', mail: 'reporter@example.com')
user.login = 'reporter'
user.password = user.password_confirmation = 'reporter123'
user.save!
project = Project.find_by_identifier('demo') || Project.new(name: 'Demo', identifier: 'demo', is_public: true)
project.trackers = Tracker.all
project.enabled_module_names = ['issue_tracking']
project.save!
unless Member.where(user: user, project: project).exists?
  Member.create!(user: user, project: project, roles: [Role.find_by_name('Manager')])
end
IssueCategory.find_or_create_by!(project: project, name: 'Mail')
